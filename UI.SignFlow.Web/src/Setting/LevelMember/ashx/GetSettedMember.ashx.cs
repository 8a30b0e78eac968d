/*
 * Returns the pay codes of the people set on a form's level, with the form and level given as
 * request values f and v and the list chosen by the kind value. Each code is wrapped in an object
 * with a single member property, and the array is written as the response text.
 */
#region Using
using System.Data;
using System.Web;
using TM.Controller;
using NCDR.SignFlow.DataAccessLayer.ColumnModel;
using NCDR.SignFlow.DataAccessLayer.TableModel;
#endregion

namespace UI.SignFlow.Web.Setting.LevelMember.ashx
{
    /// <summary>
    /// 關卡層級簽核－取得所有人員
    /// </summary>
    public class GetSettedMember : System.Web.IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";

            #region 顯示出選擇的人員
            #region 宣告
            JSONArray result = new JSONArray();

            JSONObject member;
            SQLScript sqlScript = new SQLScript();
            DBParam param = new DBParam();
            #endregion

            #region 加入人員編號
            // Kind 1 reads pass users, kind 2 decide users whose ReplaceFlag is not "1", and kind
            // 3 decide users whose ReplaceFlag is "1"; a NULL ReplaceFlag counts as "0".
            string kind = context.Request["kind"];
            DataTable tempTB;
            switch (kind)
            {
                case "1":

                    sqlScript.SQL = "SELECT payCode FROM sfwLevelPassUsers";
                    sqlScript.SQL = "WHERE ISNULL(ReplaceFlag,'0') = '0'";
                    sqlScript.SQL = "AND FormID = @FormID";
                    sqlScript.SQL = "AND LevelID = @LevelID";
                    break;

                case "2":

                    sqlScript.SQL = "SELECT payCode FROM sfwLevelDecideUsers";
                    sqlScript.SQL = "WHERE ISNULL(ReplaceFlag,'0') = '0'";
                    sqlScript.SQL = "AND FormID = @FormID";
                    sqlScript.SQL = "AND LevelID = @LevelID";
                    break;

                case "3":

                    sqlScript.SQL = "SELECT payCode FROM sfwLevelDecideUsers";
                    sqlScript.SQL = "WHERE ISNULL(ReplaceFlag,'0') = '1'";
                    sqlScript.SQL = "AND FormID = @FormID";
                    sqlScript.SQL = "AND LevelID = @LevelID";
                    break;
                // Any other kind, a missing one included, returns with an empty response body.
                default:
                    return;
            }

            param.Add("@FormID", context.Request["f"]);
            param.Add("@LevelID", context.Request["v"]);

            tempTB = CtrlDB.ExecQuery(sqlScript, param);
            // With no matching users, the response is an empty array.
            foreach (DataRow dr in tempTB.Rows)
            {
                member = new JSONObject();
                member.Add("member", dr["payCode"]);
                result.Add(member);
            }
            #endregion

            context.Response.Write(result.ToString());
            #endregion
        }

        /// <summary>
        /// Returning false makes ASP.NET create a new handler instance for each request instead of
        /// reusing one.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
