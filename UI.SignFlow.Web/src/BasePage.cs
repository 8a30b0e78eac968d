/*
 * Base page for SignFlow pages that reads the default unit, form ID, form key and level ID from
 * the request. FormID and LevelID check their value; when it is malformed, they write a message
 * and end the response.
 */
using System;
using System.Web;
using SignFlow.BusinessLayer.Module;
using System.Text.RegularExpressions;
using System.Transactions;
using ToolsFun;
using TM.Controller;

namespace UI.SignFlow.Web
{
    /// <summary>
    /// SignFlow專用BasePage，加入基本網址參數取得架構
    /// </summary>
    public class BasePage : System.Web.UI.Page
    {
        /// <summary>
        /// 取得使用者端套用的預設單位
        /// </summary>
        protected string DefaultUnit
        {
            get
            {
                // Request[...] looks the name up in the query string, form, cookies and server
                // variables in turn, so any of them can supply the value.
                if (!string.IsNullOrEmpty(Request[SysModule.DEFAULT_UNIT_NAME]))
                {
                    // Returned HTML-encoded, so characters such as < and & come back as entities.
                    return HttpUtility.HtmlEncode(Request[SysModule.DEFAULT_UNIT_NAME]);
                }
                else
                    return string.Empty;
            }
        }
        /// <summary>
        /// 取得網址上的表單代碼欄位
        /// 如果沒填,回傳 EmptyString
        /// 型態:string
        /// </summary>
        protected string FormID
        {
            get
            {
                if (!string.IsNullOrEmpty(Request[SysModule.FORM_ID_NAME]))
                {
                    try
                    {
                        // Parsing ignores case, and ToString gives back the enum's own spelling,
                        // so a name in different casing comes back normalized. A numeric string
                        // also parses, and a number that matches no member comes back as that
                        // number.
                        SignFlowForm cFormID = (SignFlowForm)(Enum.Parse(typeof(SignFlowForm), Request[SysModule.FORM_ID_NAME], true));

                        return cFormID.ToString();
                    }
                    catch
                    {
                        Response.Write("表單參數不正確。");
                        Response.End();
                    }

                }
                return string.Empty;
            }
        }

        /// <summary>
        /// 取得網址上的表單主鍵欄位
        /// 如果沒填,回傳 EmptyString
        /// 型態:string
        /// </summary>
        protected string FormPK
        {
            get
            {
                if (!string.IsNullOrEmpty(Request[SysModule.FORM_PK_NAME]))
                {
                    // Returned exactly as sent, with no encoding or format check.
                    return Request[SysModule.FORM_PK_NAME];
                }
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// 取得網址上的流程關卡欄位
        /// 如果沒填,回傳 EmptyString
        /// 型態:string
        /// </summary>
        protected string LevelID
        {
            get
            {
                if (!string.IsNullOrEmpty(Request[SysModule.LEVEL_ID_NAME]))
                {
                    // The pattern allows digits only. An empty value never reaches it, so at least
                    // one digit is needed: "03" passes, while "3a" ends the response.
                    if (Regex.IsMatch(Request[SysModule.LEVEL_ID_NAME], "^[0-9]*$"))
                        return Request[SysModule.LEVEL_ID_NAME];
                    else
                    {
                        Response.Write("流程關卡參數不正確。");
                        Response.End();
                    }
                }
                return string.Empty;
            }
        }
    }
}
