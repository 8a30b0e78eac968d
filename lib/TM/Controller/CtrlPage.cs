/*
 * Redirects the current request, either with a query built from WebParam or back to the same raw
 * URL. Refresh copies the messages that MessagePanel.Show recorded in HttpContext.Items into
 * Session, so the panels can show them again after the reload. Every method that redirects ends
 * the request.
 */
using System.Collections.Generic;
using System.Web;

namespace TM.Controller
{
    /// <summary>
    /// 頁面導向。
    /// </summary>
    public static class CtrlPage
    {
        /// <summary>Session 中帶到重新載入後顯示的訊息（MessagePanel 讀取）。</summary>
        internal const string PendingMessagesKey = "TM.PendingMessages";

        /// <summary>以這組參數重新導向目前頁面，並結束此次要求。</summary>
        public static void Go(WebParam param)
        {
            Go(HttpContext.Current.Request.Path, param);
        }

        /// <summary>以這組參數導向指定網址，並結束此次要求。</summary>
        public static void Go(string url, WebParam param)
        {
            // For example, a param holding MenuID 3 turns List.aspx into List.aspx?MenuID=3, and
            // List.aspx?a=1 into List.aspx?a=1&MenuID=3.
            string query = param.ToString();
            if (query.Length > 0)
            {
                url += (url.IndexOf('?') < 0 ? "?" : "&") + query;
            }
            HttpContext.Current.Response.Redirect(url, true);
        }

        /// <summary>重新載入目前頁面並結束此次要求；此次顯示的訊息留到重新載入後顯示。</summary>
        public static void Refresh()
        {
            HttpContext context = HttpContext.Current;
            var shown = context.Items[PendingMessagesKey] as Dictionary<string, object[]>;
            if (shown != null)
            {
                // A copy goes into Session because Items is discarded when this request ends.
                // MessagePanel.OnInit removes entries from this copy as it takes them.
                context.Session[PendingMessagesKey] = new Dictionary<string, object[]>(shown);
            }
            context.Response.Redirect(context.Request.RawUrl, true);
        }

        /// <summary>應用程式根網址，以「/」結尾。</summary>
        public static string GetHttpRootPath()
        {
            HttpRequest request = HttpContext.Current.Request;
            // Joins the scheme, host and port with ApplicationPath. At the site root
            // ApplicationPath is "/" and the result already ends with a slash; for a virtual
            // directory the slash is appended.
            string root = request.Url.GetLeftPart(System.UriPartial.Authority) + request.ApplicationPath;
            return root.EndsWith("/") ? root : root + "/";
        }
    }
}
