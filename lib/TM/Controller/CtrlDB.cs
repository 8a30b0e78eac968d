/*
 * Runs SQL batches against the SignFlow connection string, either on a new connection per call or
 * on a transaction the caller owns. Every overload ends in CreateCommand, which attaches the
 * DBParam values; the SQLScript overloads first turn the script into text. Queries fill a new
 * DataTable, and non-queries return the affected-row count.
 */
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace TM.Controller
{
    /// <summary>
    /// 資料庫存取：每次呼叫送出一個批次，參數取自 DBParam。
    /// </summary>
    public static class CtrlDB
    {
        /// <summary>Web.config 連線字串 SignFlow 的新連線（未開啟）。</summary>
        public static SqlConnection DefaultSqlConnection
        {
            // The connection string is read from configuration once and cached in the static field
            // below. A missing SignFlow entry makes the indexer return null, so .ConnectionString
            // throws here.
            get { return new SqlConnection(connectionString ?? (connectionString = ConfigurationManager.ConnectionStrings["SignFlow"].ConnectionString)); }
        }

        private static string connectionString;

        public static DataTable ExecQuery(SQLScript script)
        {
            return ExecQuery(script.ToString(), null);
        }

        public static DataTable ExecQuery(SQLScript script, DBParam param)
        {
            return ExecQuery(script.ToString(), param);
        }

        public static DataTable ExecQuery(string sql, DBParam param)
        {
            DataTable table = new DataTable();
            // Fill opens the closed connection itself and closes it again, so this overload needs
            // no Open call; the using blocks dispose the connection, command and adapter.
            using (SqlConnection conn = DefaultSqlConnection)
            using (SqlCommand command = CreateCommand(sql, param, conn, null))
            using (SqlDataAdapter adapter = new SqlDataAdapter(command))
            {
                adapter.Fill(table);
            }
            return table;
        }

        public static DataTable ExecQuery(string sql, DBParam param, ref SqlTransaction trans)
        {
            DataTable table = new DataTable();
            // Runs on the transaction's own connection, which must still be open. The caller keeps
            // ownership and must commit or roll back; the ref argument is never reassigned here.
            using (SqlCommand command = CreateCommand(sql, param, trans.Connection, trans))
            using (SqlDataAdapter adapter = new SqlDataAdapter(command))
            {
                adapter.Fill(table);
            }
            return table;
        }

        public static int ExecNonQuery(SQLScript script, DBParam param)
        {
            return ExecNonQuery(script.ToString(), param);
        }

        public static int ExecNonQuery(string sql, DBParam param)
        {
            using (SqlConnection conn = DefaultSqlConnection)
            using (SqlCommand command = CreateCommand(sql, param, conn, null))
            {
                // Unlike Fill, ExecuteNonQuery needs an open connection, so it is opened
                // explicitly before running.
                conn.Open();
                // The count is the number of rows affected; statements that change no rows, or run
                // under SET NOCOUNT ON, give -1.
                return command.ExecuteNonQuery();
            }
        }

        public static int ExecNonQuery(SQLScript script, DBParam param, ref SqlTransaction trans)
        {
            return ExecNonQuery(script.ToString(), param, ref trans);
        }

        public static int ExecNonQuery(string sql, DBParam param, ref SqlTransaction trans)
        {
            using (SqlCommand command = CreateCommand(sql, param, trans.Connection, trans))
            {
                return command.ExecuteNonQuery();
            }
        }

        private static SqlCommand CreateCommand(string sql, DBParam param, SqlConnection conn, SqlTransaction trans)
        {
            SqlCommand command = new SqlCommand(sql, conn, trans);
            // A null DBParam sends the batch with no parameters, so any @name the SQL uses must be
            // declared inside the batch itself.
            if (param != null)
            {
                param.CopyTo(command);
            }
            return command;
        }
    }
}
