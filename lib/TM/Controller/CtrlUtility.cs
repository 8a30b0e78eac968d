/*
 * Small static helpers: an MD5 hex digest of UTF-8 text, reformatting of date strings through
 * DateTime.Parse, and a string split that keeps empty entries.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace TM.Controller
{
    public static class CtrlEncryption
    {
        /// <summary>字串（UTF-8）的 MD5，32 位小寫十六進位。</summary>
        public static string GetMD5Text(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
                // BitConverter writes dash-separated uppercase pairs such as "AB-CD-..."; removing
                // the dashes and lowercasing gives 32 hex characters.
                return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
            }
        }
    }

    public enum DateTimeFormat
    {
        /// <summary>yyyy/MM/dd</summary>
        YearMonthDay,
        /// <summary>yyyyMMdd</summary>
        ISODatePlain
    }

    public static class CtrlDateTime
    {
        /// <summary>日期時間字串轉為 yyyy/MM/dd HH:mm:ss。</summary>
        public static string GetString(string dateTime)
        {
            // Parsing uses the current culture and throws FormatException on text it cannot read.
            // The quoted '/' and ':' stay literal instead of becoming the culture's separators.
            return DateTime.Parse(dateTime).ToString("yyyy'/'MM'/'dd HH':'mm':'ss");
        }

        public static string GetString(string dateTime, DateTimeFormat format)
        {
            // Any format other than ISODatePlain falls back to the slash form, and the time part
            // is dropped either way.
            return DateTime.Parse(dateTime).ToString(format == DateTimeFormat.ISODatePlain ? "yyyyMMdd" : "yyyy'/'MM'/'dd");
        }
    }

    public static class CtrlString
    {
        /// <summary>依分隔字串切開，保留空白項目；null 得到空陣列。</summary>
        public static string[] Split(string text, string separator)
        {
            // For example, "a,,b" split on "," gives three items, the middle one empty.
            return text == null ? new string[0] : text.Split(new[] { separator }, StringSplitOptions.None);
        }
    }
}
