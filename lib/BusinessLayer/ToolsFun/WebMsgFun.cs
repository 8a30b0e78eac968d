/*
 * Shows a message as a browser alert, either on the current Page or written straight into the
 * response.
 */
using System.Web;
using System.Web.UI;

namespace ToolsFun
{
    /// <summary>
    /// 在瀏覽器顯示訊息。
    /// </summary>
    public static class WebMsgFun
    {
        /// <summary>
        /// 以 alert 顯示訊息：加在本次要求的網頁上（Server.Execute 執行的網頁也加在原網頁上）。
        /// </summary>
        public static void Show(string message)
        {
            // The message becomes a quoted, escaped JavaScript literal, so quotes or line breaks
            // in it cannot end the string.
            string script = "alert(" + HttpUtility.JavaScriptStringEncode(message, true) + ");";
            Page page = HttpContext.Current.Handler as Page;
            if (page != null)
                page.ClientScript.RegisterStartupScript(typeof(WebMsgFun), script, script, true);
            else
                HttpContext.Current.Response.Write("<script type=\"text/javascript\">" + script + "</script>");
        }
    }
}
