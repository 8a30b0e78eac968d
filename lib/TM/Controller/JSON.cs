/*
 * Builds JSON text from ordered name/value pairs. JSONObject.ToString writes members in insertion
 * order, and ToJson formats each value by its type. Nested JSONObject or JSONArray values are
 * written through their own ToString, and JSONArray holds only JSONObject items.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Web;

namespace TM.Controller
{
    /// <summary>
    /// JSON 物件；ToString 輸出 JSON 文字。
    /// </summary>
    public class JSONObject
    {
        private readonly List<KeyValuePair<string, object>> _members = new List<KeyValuePair<string, object>>();

        public void Add(string name, object value)
        {
            _members.Add(new KeyValuePair<string, object>(name, value));
        }

        public override string ToString()
        {
            StringBuilder text = new StringBuilder("{");
            foreach (KeyValuePair<string, object> member in _members)
            {
                // A length above 1 means a member has already been written after the opening
                // brace, so a comma is needed first.
                if (text.Length > 1)
                {
                    text.Append(',');
                }
                // JavaScriptStringEncode with true escapes the name and adds the double quotes; a
                // repeated name is written twice.
                text.Append(HttpUtility.JavaScriptStringEncode(member.Key, true)).Append(':').Append(ToJson(member.Value));
            }
            return text.Append('}').ToString();
        }

        internal static string ToJson(object value)
        {
            // DBNull counts as null, so DataRow values can be passed in directly.
            if (value == null || value == DBNull.Value)
            {
                return "null";
            }
            if (value is bool)
            {
                return (bool)value ? "true" : "false";
            }
            if (value is JSONObject || value is JSONArray)
            {
                return value.ToString();
            }
            // Numbers use the invariant culture so the decimal separator is always a dot: 1.5
            // stays 1.5 even where the culture writes 1,5. Other types, such as DateTime or char,
            // become quoted strings.
            if (value is int || value is short || value is long || value is byte || value is decimal || value is double || value is float)
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            return HttpUtility.JavaScriptStringEncode(value.ToString(), true);
        }
    }

    /// <summary>
    /// JSON 陣列；ToString 輸出 JSON 文字，空陣列為 []。
    /// </summary>
    public class JSONArray
    {
        private readonly List<JSONObject> _items = new List<JSONObject>();

        public void Add(JSONObject item)
        {
            _items.Add(item);
        }

        public override string ToString()
        {
            // string.Join calls each item's ToString, so two objects give [{...},{...}].
            return "[" + string.Join(",", _items) + "]";
        }
    }
}
