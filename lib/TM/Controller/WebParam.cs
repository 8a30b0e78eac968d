/*
 * Ordered query-string builder used by CtrlPage.Go and by PagerStyle1 links. Keys are unique: Add
 * replaces an existing key in place, so its position stays. The keepMenuID constructor and
 * UseCurrent read the current request and therefore need HttpContext.Current.
 */
using System.Collections.Generic;
using System.Text;
using System.Web;

namespace TM.Controller
{
    /// <summary>
    /// 網址參數組；ToString 產生不含「?」的查詢字串，鍵與值皆經 URL 編碼。
    /// </summary>
    public class WebParam
    {
        private const string MenuIDName = "MenuID";
        private readonly List<KeyValuePair<string, string>> _items = new List<KeyValuePair<string, string>>();

        public WebParam()
        {
        }

        /// <summary>新的參數組；keepMenuID 為 true 時沿用目前網址的 MenuID。</summary>
        public WebParam(bool keepMenuID)
        {
            // A missing or empty MenuID in the current URL adds nothing.
            string menuID = keepMenuID ? HttpContext.Current.Request.QueryString[MenuIDName] : null;
            if (!string.IsNullOrEmpty(menuID))
            {
                Add(MenuIDName, menuID);
            }
        }

        /// <summary>加入參數；同名參數取代原值。</summary>
        public void Add(string key, object value)
        {
            // A null value becomes an empty string, so the key is still written as key=.
            KeyValuePair<string, string> item = new KeyValuePair<string, string>(key, value == null ? "" : value.ToString());
            // Keys match case-sensitively, so Page and page are kept as two entries.
            int index = _items.FindIndex(p => p.Key == key);
            if (index < 0)
            {
                _items.Add(item);
            }
            else
            {
                _items[index] = item;
            }
        }

        /// <summary>載入目前網址的全部參數。</summary>
        public void UseCurrent()
        {
            var query = HttpContext.Current.Request.QueryString;
            // AllKeys holds null for a bare item without '=', such as ?abc; such items are
            // skipped.
            foreach (string key in query.AllKeys)
            {
                if (key != null)
                {
                    // For a key repeated in the URL, the indexer joins its values with commas, so
                    // a=1&a=2 becomes a single a=1,2.
                    Add(key, query[key]);
                }
            }
        }

        public override string ToString()
        {
            StringBuilder text = new StringBuilder();
            foreach (KeyValuePair<string, string> item in _items)
            {
                if (text.Length > 0)
                {
                    text.Append('&');
                }
                // UrlEncode turns spaces into + and a comma into %2c; for example, key q with
                // value "a b" gives q=a+b.
                text.Append(HttpUtility.UrlEncode(item.Key)).Append('=').Append(HttpUtility.UrlEncode(item.Value));
            }
            return text.ToString();
        }
    }
}
