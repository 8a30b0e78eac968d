/*
 * Generates and runs parameterized SQL for one table whose name, key columns and filter columns
 * are fixed at construction. Reads go through Select, which turns the given values into equality
 * tests on the leading filter columns. Writes build an INSERT from the non-null fields of a
 * DataRow, or an UPDATE or DELETE whose WHERE comes from the key values through KeyCondition.
 * Table and column names come from the constructor and from the row's DataTable, while every value
 * travels as a DBParam parameter. A SqlTransaction passed by ref places the statement in that
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using TM.Controller;

namespace SELMEREN.SignFlow.DataAccessLayer
{
    /// <summary>
    /// 一個資料表的存取：依條件欄位查詢，依主鍵新增、修改、刪除資料列；值皆以參數傳入。
    /// </summary>
    public class SignFlowTable
    {
        private readonly string Name;
        private readonly string[] Keys;
        private readonly string[] Filters;

        /// <param name="Name">資料表名稱</param>
        /// <param name="Keys">主鍵欄位（Update、Delete 的條件）</param>
        /// <param name="Filters">GetDataRow、GetDataTable 依序比對的欄位；省略時同主鍵</param>
        public SignFlowTable(string Name, string[] Keys, params string[] Filters)
        {
            this.Name = Name;
            this.Keys = Keys;
            // When no filter columns are given, lookups filter by the key columns in key order.
            this.Filters = Filters.Length > 0 ? Filters : Keys;
        }

        /// <summary>
        /// 資料表的欄位（沒有資料列），TableName 為資料表名稱；每次取得都是新的物件。
        /// </summary>
        public DataTable EmptyTable
        {
            get { return Select(new object[0], null); }
        }

        /// <summary>
        /// 條件欄位的前幾個等於所給的值的資料列（值的個數即比對的欄位數）。
        /// </summary>
        public DataTable GetDataRow(params object[] Values)
        {
            // E.g. on sfwRecTop, GetDataRow(5, 2) queries WHERE CaseID = @f0 AND CaseStatus = @f1.
            // Giving more values than there are filter columns makes Select index past Filters and
            // throw.
            return Select(Values, null);
        }

        public DataTable GetDataTable(params object[] Values)
        {
            return Select(Values, null);
        }

        public DataTable GetDataTable(string FormID, string LevelID, ref SqlTransaction Tran)
        {
            // Compares the first two filter columns inside Tran, whatever they are named; for
            // sfwLevelButtonSet these are FormID and LevelID.
            return Select(new object[] { FormID, LevelID }, Tran);
        }

        /// <summary>
        /// 新增資料列：寫入有值的欄位，沒有值的欄位取資料表的預設值。
        /// </summary>
        public void Insert(ref DataRow Row, ref SqlTransaction Tran)
        {
            List<string> columns = new List<string>();
            List<string> names = new List<string>();
            DBParam param = new DBParam();
            foreach (DataColumn column in Row.Table.Columns)
            {
                // Skipping DBNull leaves those columns to the database default, and parameters are
                // numbered by kept columns. So a sfwRecDtl row with only FormID and LevelID set
                // gives INSERT INTO sfwRecDtl (FormID, LevelID) VALUES (@p0, @p1).
                if (Row[column] == DBNull.Value)
                    continue;
                string name = "@p" + names.Count;
                columns.Add(column.ColumnName);
                names.Add(name);
                param.Add(name, Row[column]);
            }
            string sql = "INSERT INTO " + Name + " (" + string.Join(", ", columns) + ") VALUES (" + string.Join(", ", names) + ")";
            CtrlDB.ExecNonQuery(sql, param, ref Tran);
        }

        public void Update(ref DataRow Row)
        {
            SqlTransaction tran = null;
            // A null transaction makes Execute run the statement on its own connection.
            Update(ref Row, ref tran);
        }

        /// <summary>
        /// 依主鍵修改資料列的其他欄位。
        /// </summary>
        public void Update(ref DataRow Row, ref SqlTransaction Tran)
        {
            List<string> sets = new List<string>();
            DBParam param = new DBParam();
            foreach (DataColumn column in Row.Table.Columns)
            {
                // Key columns, matched by exact case-sensitive name, stay out of SET and go into
                // WHERE. Every other column of the row's table is written, including DBNull ones,
                // not only the changed ones.
                if (Array.IndexOf(Keys, column.ColumnName) >= 0)
                    continue;
                string name = "@v" + sets.Count;
                sets.Add(column.ColumnName + " = " + name);
                param.Add(name, Row[column]);
            }
            // SET parameters are @v0, @v1… and key parameters @k0, @k1…, so both share one DBParam
            // without clashing. E.g. a sfwLevel row with FormID, LevelID and TargetURI gives
            // UPDATE sfwLevel SET TargetURI = @v0 WHERE FormID = @k0 AND LevelID = @k1.
            Execute("UPDATE " + Name + " SET " + string.Join(", ", sets) + " WHERE " + KeyCondition(Row, param), param, ref Tran);
        }

        public void Delete(ref DataRow Row)
        {
            SqlTransaction tran = null;
            Delete(ref Row, ref tran);
        }

        /// <summary>
        /// 依主鍵刪除資料列。
        /// </summary>
        public void Delete(ref DataRow Row, ref SqlTransaction Tran)
        {
            DBParam param = new DBParam();
            Execute("DELETE FROM " + Name + " WHERE " + KeyCondition(Row, param), param, ref Tran);
        }

        private string KeyCondition(DataRow Row, DBParam Param)
        {
            string[] conditions = new string[Keys.Length];
            for (int i = 0; i < Keys.Length; i++)
            {
                conditions[i] = Keys[i] + " = @k" + i;
                // Key values come from the row's current values, and the row's table must contain
                // every key column or the indexer throws.
                Param.Add("@k" + i, Row[Keys[i]]);
            }
            return string.Join(" AND ", conditions);
        }

        /// <summary>
        /// 沒有交易時自行開啟連線執行（呼叫端的 TransactionScope 不納入，見連線字串的 Enlist=false）。
        /// </summary>
        private static void Execute(string Sql, DBParam Param, ref SqlTransaction Tran)
        {
            if (Tran != null)
                CtrlDB.ExecNonQuery(Sql, Param, ref Tran);
            else
                CtrlDB.ExecNonQuery(Sql, Param);
        }

        /// <summary>
        /// 沒有給值時不比對任何資料列，只取欄位。
        /// </summary>
        private DataTable Select(object[] Values, SqlTransaction Tran)
        {
            string[] conditions = new string[Values.Length];
            for (int i = 0; i < Values.Length; i++)
            {
                conditions[i] = Filters[i] + " = @f" + i;
            }
            string sql = "SELECT * FROM " + Name + " WHERE " + (Values.Length > 0 ? string.Join(" AND ", conditions) : "1 = 0");
            DBParam param = new DBParam();
            for (int i = 0; i < Values.Length; i++)
            {
                param.Add("@f" + i, Values[i]);
            }
            DataTable table = Tran == null ? CtrlDB.ExecQuery(sql, param) : CtrlDB.ExecQuery(sql, param, ref Tran);
            table.TableName = Name;
            return table;
        }
    }
}
