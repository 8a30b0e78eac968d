/*
 * Reads and writes DataRow fields by column name, mapping DBNull to an empty string on read and
 * null to DBNull on write.
 */
using System;
using System.Data;

namespace TM.Controller
{
    /// <summary>
    /// 依欄位名稱讀寫 DataRow。
    /// </summary>
    public static class CtrlDataRow
    {
        /// <summary>欄位值的字串；DBNull 為空字串。</summary>
        public static string GetVal(ref DataRow row, string column)
        {
            // An unknown column name throws ArgumentException from the DataRow indexer; GetObject
            // returns DBNull as it is.
            object value = row[column];
            return value == DBNull.Value ? "" : value.ToString();
        }

        public static object GetObject(ref DataRow row, string column)
        {
            return row[column];
        }

        public static void SetVal(ref DataRow row, string column, object value)
        {
            row[column] = value ?? DBNull.Value;
        }
    }
}
