/*
 * Holds named parameter values in insertion order; CtrlDB.CreateCommand copies them onto each
 * SqlCommand it builds.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace TM.Controller
{
    /// <summary>
    /// SQL 參數集合；名稱含 @，null 值以 NULL 送出。
    /// </summary>
    public class DBParam
    {
        private readonly List<KeyValuePair<string, object>> _items = new List<KeyValuePair<string, object>>();

        public DBParam()
        {
        }

        public DBParam(string name, object value)
        {
            Add(name, value);
        }

        public void Add(string name, object value)
        {
            // Names are neither checked nor deduplicated; each is passed to AddWithValue exactly
            // as given, so it must include the @.
            _items.Add(new KeyValuePair<string, object>(name, value));
        }

        public void Clear()
        {
            _items.Clear();
        }

        internal void CopyTo(SqlCommand command)
        {
            foreach (KeyValuePair<string, object> item in _items)
            {
                // AddWithValue infers the SQL type from the CLR type. null is swapped for DBNull
                // because a parameter whose value is null is treated as not supplied.
                command.Parameters.AddWithValue(item.Key, item.Value ?? DBNull.Value);
            }
        }
    }
}
