/*
 * Checks that rows written through the SELMEREN table models, with the column constants the pages
 * use, are what the raw SQL and CtrlDataRow reads of other pages and of the NCDR column model
 * find. Two tests run entirely inside InTransaction, whose transaction is always rolled back, so
 * their rows never reach the database. The third needs committed rows for calls made without a
 * transaction, so it commits and then deletes everything under its key prefix in finally. Command,
 * Exec, Query and Scalar run SQL on the test's own transaction with values bound as @p0, @p1 and
 * so on, while Params builds named parameters for CtrlDB.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using SELMEREN.SignFlow.DataAccessLayer.ColumnModel;
using SELMEREN.SignFlow.DataAccessLayer.TableModel;
using TM.Controller;
using Xunit;
using NcdrColumn = NCDR.SignFlow.DataAccessLayer.ColumnModel;

namespace SignFlow.Tests
{
    /// <summary>
    /// Rules of the data layer against the stand-in database: what a job writes through the column
    /// models is what the SQL of the job that reads it finds, and Update/Delete touch only the keyed
    /// row. Each test uses keys of its own and leaves nothing behind.
    /// </summary>
    public class DataLayerTests
    {
        /// <summary>
        /// Static, so every test of the class in one run shares this key: DL followed by the first
        /// eight hex digits of a new GUID. The rolled-back tests use it as is, and the committed
        /// test appends a and b to it.
        /// </summary>
        private static readonly string Key = "DL" + Guid.NewGuid().ToString("N").Substring(0, 8);

        [Fact]
        public void SignOffRecordWrittenByActionPageIsReadByLogMailAndProgressSql()
        {
            InTransaction(tran =>
            {
                // Approve: the detail row as SysTableCollect builds it, then the log copy SysOperation makes.
                DataRow dtl = NewRow(SysTable.sfwRecDtl);
                // Values alternate with column constants; the print check below only holds if
                // Memo, CreateUserName and CreateIP of the detail model name the columns that the
                // log copy carries into PassMemo, LoginUserName and ClientIP.
                Set(dtl, sfwRecDtl.FormID, "Payment0", sfwRecDtl.FormPK, Key, sfwRecDtl.LevelID, "1", sfwRecDtl.ActID, "Approve",
                    sfwRecDtl.PassFlag, "1", sfwRecDtl.PassUserSysNo, 2, sfwRecDtl.PassUserName, "陳大文", sfwRecDtl.PassDate, DateTime.Today,
                    sfwRecDtl.PassDTime, DateTime.Now, sfwRecDtl.Memo, "同意此案件", sfwRecDtl.CreateUserSysNo, 5, sfwRecDtl.CreateUserName, "代理人",
                    sfwRecDtl.CreateDTime, DateTime.Now, sfwRecDtl.CreateIP, "127.0.0.1");
                SysTable.sfwRecDtl.Insert(ref dtl, ref tran);
                // The copied row's SNo is one more than the largest serial of the same form and
                // record, or 1 when there is none, as here; the INSERT names no target columns, so
                // the selected list must keep the log table's column order.
                Exec(tran, "INSERT INTO sfwRecDtlLog\nSELECT FormID, FormPK, LevelID,\n(SELECT ISNULL(MAX(SNo),0) + 1 FROM sfwRecDtlLog WHERE FormID = sfwRecDtl.FormID AND FormPK = sfwRecDtl.FormPK) AS SNo\n"
                    + ",ActID, ActName, DispBtnText, PassFlag, PassDate, PassDTime, PassUserNo, PassUserName, PassMemo, LoginUserNo, LoginUserName, CreateDTime, ClientIP\n"
                    + "FROM sfwRecDtl WHERE FormID = @p0 AND FormPK = @p1 AND LevelID = @p2", "Payment0", Key, "1");

                // Back to the previous level: the log row built through the log model.
                DataRow log = NewRow(SysTable.sfwRecDtlLog);
                // Serial 2 is set by hand to follow the copied row. The print check then ties
                // ExecUserName, Memo, ExecPersonName and IP of the log model to PassUserName,
                // PassMemo, LoginUserName and ClientIP, and requires a CreateDTime.
                Set(log, sfwRecDtlLog.FormID, "Payment0", sfwRecDtlLog.FormPK, Key, sfwRecDtlLog.LevelID, "2", sfwRecDtlLog.SerialNo, (short)2,
                    sfwRecDtlLog.ActID, "Back_to_Previous_Level", sfwRecDtlLog.IsComputingActionStat, "0", sfwRecDtlLog.ExecDate, DateTime.Today,
                    sfwRecDtlLog.ExecuteDTime, DateTime.Now, sfwRecDtlLog.ExecUserNo, 3, sfwRecDtlLog.ExecUserName, "李美華",
                    sfwRecDtlLog.Memo, "請補附件", sfwRecDtlLog.ExecPersonNo, 3, sfwRecDtlLog.ExecPersonName, "李美華",
                    sfwRecDtlLog.ExecPersonDTime, DateTime.Now, sfwRecDtlLog.IP, "127.0.0.2");
                SysTable.sfwRecDtlLog.Insert(ref log, ref tran);

                // LogPrint/Print.aspx.cs
                DataTable printed = Query(tran, "SELECT RD.SNo, RD.PassUserName AS '實際簽核者', RD.PassMemo AS '簽核意見', RD.CreateDTime, RD.LoginUserName AS '建立人員', RD.ClientIP"
                    + " FROM sfwRecDtlLog RD Right Join sfwLevel L ON RD.FormID = L.FormID AND RD.LevelID = L.LevelID"
                    + " WHERE RD.FormID = @p0 AND RD.FormPK = @p1 ORDER BY RD.CreateDTime ASC", "Payment0", Key);
                // The WHERE on the RD columns drops the level rows the right join leaves
                // unmatched, so two rows come back only if Payment0 has levels 1 and 2 in
                // sfwLevel; the rows are then compared by position in CreateDTime order.
                Assert.Equal(2, printed.Rows.Count);
                // Pick skips column 3, CreateDTime, whose value depends on the clock; SNo comes
                // back as a short.
                Assert.Equal(new object[] { (short)1, "陳大文", "同意此案件", "代理人", "127.0.0.1" }, Pick(printed.Rows[0], 0, 1, 2, 4, 5));
                Assert.Equal(new object[] { (short)2, "李美華", "請補附件", "李美華", "127.0.0.2" }, Pick(printed.Rows[1], 0, 1, 2, 4, 5));
                Assert.NotEqual(DBNull.Value, printed.Rows[1]["CreateDTime"]);

                // Action page SendMail reads the current level's detail row under its Exec* names.
                DataRow mail = Query(tran, "SELECT * FROM sfwRecDtl WHERE FormID = @p0 AND FormPK = @p1", "Payment0", Key).Rows[0];
                // The dates are only parsed, since their values depend on the clock, but they must
                // be readable under the Exec* names of the detail model, just as ExecUserName must
                // give the approver's name written above.
                DateTime.Parse(CtrlDataRow.GetVal(ref mail, sfwRecDtl.ExecPersonDTime));
                DateTime.Parse(CtrlDataRow.GetVal(ref mail, sfwRecDtl.ExecDate));
                Assert.Equal("陳大文", CtrlDataRow.GetVal(ref mail, sfwRecDtl.ExecUserName));
                Assert.Equal("同意此案件", CtrlDataRow.GetVal(ref mail, sfwRecDtl.Memo));
            });
        }

        [Fact]
        public void FormStateWrittenByActionAndRetrievePagesIsReadByListsAndProcs()
        {
            InTransaction(tran =>
            {
                DataRow main = NewRow(SysTable.sfwRecMain);
                // A new record at level 1, unfinished and undecided; FormPK is named by a literal
                // string rather than by a constant.
                Set(main, sfwRecMain.FormID, "Payment0", "FormPK", Key, sfwRecMain.CurrentLevelID, "1", sfwRecMain.FinishFlag, "0", sfwRecMain.DecisionStatus, "0");
                SysTable.sfwRecMain.Insert(ref main, ref tran);

                // Approve at the first level, then decide at the last one.
                Set(main, sfwRecMain.CurrentLevelID, "2", sfwRecMain.LastModifyUserName, "陳大文");
                // The same row object is updated again, so each Update writes the values set so
                // far on the keyed row.
                SysTable.sfwRecMain.Update(ref main, ref tran);
                // The sender shown by the lists must now be 陳大文, taken from SendingUserName or,
                // when that is null, from CreateUserName.
                Assert.Equal("陳大文", Scalar(tran, "SELECT ISNULL(SendingUserName,CreateUserName) AS '送件人' FROM sfwRecMain WHERE FormPK = @p0", Key));

                Set(main, sfwRecMain.SubmitStatus, "1", sfwRecMain.DecisionStatus, "1", sfwRecMain.DecisionDate, DateTime.Today,
                    sfwRecMain.DecisionDTime, DateTime.Now, sfwRecMain.DecisionUserNo, 3, sfwRecMain.DecisionUserName, "李美華");
                SysTable.sfwRecMain.Update(ref main, ref tran);
                // Decide list, Retrieve list and Todo list conditions.
                Assert.Equal("李美華", Scalar(tran, "SELECT ExecUserName FROM sfwRecMain WHERE ISNULL(FinishFlag,'0') = '1' AND ExecUserNo = @p1 AND ExecDate IS NOT NULL AND ExecDTime IS NOT NULL AND FormPK = @p0", Key, 3));
                Assert.Equal(0, Query(tran, "SELECT FormID FROM sfwRecMain WHERE ISNULL(FinishFlag,'0') = '0' AND FormPK = @p0", Key).Rows.Count);
                // SyncApply (SELMEREN) and SyncExpense (NCDR) read the same flag.
                DataRow read = Query(tran, "SELECT * FROM sfwRecMain WHERE FormPK = @p0", Key).Rows[0];
                Assert.Equal("1", CtrlDataRow.GetVal(ref read, sfwRecMain.FinishFlag));
                // The SELMEREN and NCDR column models must both reach the same finish flag, and
                // the NCDR execDate must hold the decision date.
                Assert.Equal("1", CtrlDataRow.GetVal(ref read, NcdrColumn.sfwRecMain.finishFlag));
                Assert.NotEqual(DBNull.Value, read[NcdrColumn.sfwRecMain.execDate]);

                // Retrieve sends it back: the decide button must be usable again.
                Set(main, sfwRecMain.FinishFlag, "0", sfwRecMain.ExecFlag, "0");
                SysTable.sfwRecMain.Update(ref main, ref tran);
                read = Query(tran, "SELECT * FROM sfwRecMain WHERE FormPK = @p0", Key).Rows[0];
                Assert.Equal("0", CtrlDataRow.GetVal(ref read, sfwRecMain.DecisionStatus));
                Assert.Equal("0", CtrlDataRow.GetVal(ref read, sfwRecMain.SubmitStatus));
            });
        }

        [Fact]
        public void UpdateAndDeleteTouchOnlyTheKeyedRow()
        {
            // Records a and b each get detail levels 1 and 2; this test commits, so its cleanup in
            // finally removes every row whose FormPK starts with the key.
            try
            {
                using (SqlConnection conn = CtrlDB.DefaultSqlConnection)
                {
                    conn.Open();
                    SqlTransaction tran = conn.BeginTransaction();
                    foreach (string pk in new[] { Key + "a", Key + "b" })
                    {
                        DataRow main = NewRow(SysTable.sfwRecMain);
                        Set(main, sfwRecMain.FormID, "Payment1", "FormPK", pk, sfwRecMain.FinishFlag, "1");
                        SysTable.sfwRecMain.Insert(ref main, ref tran);
                        foreach (string level in new[] { "1", "2" })
                        {
                            DataRow dtl = NewRow(SysTable.sfwRecDtl);
                            Set(dtl, sfwRecDtl.FormID, "Payment1", sfwRecDtl.FormPK, pk, sfwRecDtl.LevelID, level);
                            SysTable.sfwRecDtl.Insert(ref dtl, ref tran);
                        }
                    }
                    // Committed, because the model calls below run without this transaction and
                    // must see the rows.
                    tran.Commit();
                }

                // Expense and Retrieve "back to previous level": the forms without a transaction.
                DataRow row = SysTable.sfwRecMain.GetDataRow("Payment1", Key + "a").Rows[0];
                CtrlDataRow.SetVal(ref row, sfwRecMain.FinishFlag, "0");
                SysTable.sfwRecMain.Update(ref row);
                row = SysTable.sfwRecDtl.GetDataRow("Payment1", Key + "a", "2").Rows[0];
                SysTable.sfwRecDtl.Delete(ref row);

                DataTable rows = CtrlDB.ExecQuery("SELECT FormPK, FinishFlag FROM sfwRecMain WHERE FormPK LIKE @pk ORDER BY FormPK", Params("@pk", Key + "%"));
                // Ordering by FormPK puts a first with its cleared 0, then b with its untouched 1.
                Assert.Equal(new object[] { "0", "1" }, new[] { rows.Rows[0][1], rows.Rows[1][1] });
                // Record a keeps only its level 1 detail row, while b still has both.
                Assert.Equal(1, SysTable.sfwRecDtl.GetDataTable("Payment1", Key + "a").Rows.Count);
                Assert.Equal(2, SysTable.sfwRecDtl.GetDataTable("Payment1", Key + "b").Rows.Count);
            }
            finally
            {
                // Both DELETE statements run in one batch with the shared @pk, the details before
                // the main rows.
                CtrlDB.ExecNonQuery("DELETE FROM sfwRecDtl WHERE FormPK LIKE @pk\nDELETE FROM sfwRecMain WHERE FormPK LIKE @pk", Params("@pk", Key + "%"));
            }
        }

        private static DataRow NewRow(SELMEREN.SignFlow.DataAccessLayer.SignFlowTable table)
        {
            // The new row has the table's columns but is not yet added to any table; Insert writes
            // it.
            return table.EmptyTable.NewRow();
        }

        /// <summary>Sets column/value pairs through CtrlDataRow, as the pages do.</summary>
        private static void Set(DataRow row, params object[] pairs)
        {
            // Pairs are read as column name then value, so the arguments must come in pairs.
            for (int i = 0; i < pairs.Length; i += 2)
            {
                CtrlDataRow.SetVal(ref row, (string)pairs[i], pairs[i + 1]);
            }
        }

        private static object[] Pick(DataRow row, params int[] columns)
        {
            // Values are taken by column index, in the order the indexes are given.
            return Array.ConvertAll(columns, c => row[c]);
        }

        private static DBParam Params(params object[] pairs)
        {
            // Unlike Exec and Query, the parameter names are passed in full, such as @pk.
            DBParam param = new DBParam();
            for (int i = 0; i < pairs.Length; i += 2)
            {
                param.Add((string)pairs[i], pairs[i + 1]);
            }
            return param;
        }

        /// <summary>Runs the work in a transaction that is rolled back, so nothing stays behind.</summary>
        private static void InTransaction(Action<SqlTransaction> work)
        {
            using (SqlConnection conn = CtrlDB.DefaultSqlConnection)
            {
                conn.Open();
                SqlTransaction tran = conn.BeginTransaction();
                try
                {
                    work(tran);
                }
                finally
                {
                    // The rollback in finally runs whether the work passes or throws, so a failing
                    // assertion still leaves no rows; the connection is disposed afterwards.
                    tran.Rollback();
                }
            }
        }

        private static SqlCommand Command(SqlTransaction tran, string sql, object[] values)
        {
            // Every command is given the transaction as well as its connection, because SqlClient
            // refuses to run a command on a connection with a pending local transaction unless the
            // command carries that transaction.
            SqlCommand command = new SqlCommand(sql, tran.Connection, tran);
            for (int i = 0; i < values.Length; i++)
            {
                // AddWithValue takes the SQL type from the .NET value, so a string is sent as
                // nvarchar and an int as int.
                command.Parameters.AddWithValue("@p" + i, values[i]);
            }
            return command;
        }

        private static void Exec(SqlTransaction tran, string sql, params object[] values)
        {
            using (SqlCommand command = Command(tran, sql, values))
            {
                command.ExecuteNonQuery();
            }
        }

        private static DataTable Query(SqlTransaction tran, string sql, params object[] values)
        {
            DataTable table = new DataTable();
            using (SqlCommand command = Command(tran, sql, values))
            using (SqlDataAdapter adapter = new SqlDataAdapter(command))
            {
                // The connection is already open, and Fill leaves it in the state it found it.
                adapter.Fill(table);
            }
            return table;
        }

        private static object Scalar(SqlTransaction tran, string sql, params object[] values)
        {
            DataTable table = Query(tran, sql, values);
            // Null when no row matches; otherwise the first cell, which may be DBNull.
            return table.Rows.Count > 0 ? table.Rows[0][0] : null;
        }
    }
}
