/*
 * Parses the MenuID request value once, when the object is constructed, into name/value pairs and
 * answers lookups on them; a missing MenuID gives an empty set.
 */
using System.Collections.Specialized;
using System.Web;

namespace Sys.BusinessLayer.Info
{
    /// <summary>
    /// 選單設定：網址參數 MenuID 的值為一組「名稱=值」（以 &amp; 相接），例如 ShowButton=1。
    /// </summary>
    public class MenuID
    {
        private readonly NameValueCollection _settings;

        public MenuID()
        {
            _settings = HttpUtility.ParseQueryString(HttpContext.Current.Request["MenuID"] ?? string.Empty);
        }

        public bool HasKey(string key)
        {
            // A key given with an empty value, as in ShowButton=, still counts as present.
            return _settings[key] != null;
        }

        public string GetVal(string key)
        {
            return _settings[key] ?? string.Empty;
        }
    }
}
