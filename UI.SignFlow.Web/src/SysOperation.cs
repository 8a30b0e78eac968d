/*
 * Writes sign-flow record changes to the database, each as one unit of work. Every public method
 * opens the default connection, starts one transaction, and applies inserts, updates or deletes to
 * sfwRecMain, sfwRecDtl, sfwRecDtlLog or the payment tables. It takes the rows from DataTables the
 * caller has already filled, then commits only after every step has passed. If any step throws,
 * Commit is skipped, the exception is rethrown, and the using block disposes the connection. Most
 * methods read Rows[0] of each table passed in, so those tables must hold at least one row.
 */
using System.Data;
using System.Data.SqlClient;

using TM.Controller;
using SELMEREN.SignFlow.DataAccessLayer.ColumnModel;
using SELMEREN.SignFlow.DataAccessLayer.TableModel;

namespace UI.SignFlow.Web
{
    public class SysOperation
    {
        /// <summary>
        /// Saves the first row of TableRM to sfwRecMain, alone in its own transaction.
        /// </summary>
        public static void UpdateMailToFirstLevelFlagAfterSendMail(DataTable TableRM)
        {
            using (SqlConnection sqlConn = CtrlDB.DefaultSqlConnection)
            {
                sqlConn.Open();
                SqlTransaction sqlTran = sqlConn.BeginTransaction();
                try
                {
                    DataRow currentRow = TableRM.Rows[0];
                    SysTable.sfwRecMain.Update(ref currentRow, ref sqlTran);
                    sqlTran.Commit();
                }
                catch { throw; }
            }
        }

        /// <summary>
        /// Logs the step, then removes the main record and every detail row passed in. TableRDLog
        /// and TableRM must each have a row. TableRD may be empty, in which case no detail is
        /// deleted. All three steps share sqlTran, so they commit together or not at all.
        /// </summary>
        public static void EXEC_PROC_BACK_TO_APPLICANT(DataTable TableRM, DataTable TableRD, DataTable TableRDLog)
        {
            using (SqlConnection sqlConn = CtrlDB.DefaultSqlConnection)
            {
                sqlConn.Open();
                SqlTransaction sqlTran = sqlConn.BeginTransaction();
                try
                {
                    DataRow currentRow = TableRDLog.Rows[0];
                    SysTable.sfwRecDtlLog.Insert(ref currentRow, ref sqlTran);

                    currentRow = TableRM.Rows[0];
                    SysTable.sfwRecMain.Delete(ref currentRow, ref sqlTran);

                    foreach (DataRow row in TableRD.Rows)
                    {
                        currentRow = row;
                        SysTable.sfwRecDtl.Delete(ref currentRow, ref sqlTran);

                    }
                    sqlTran.Commit();
                }
                catch { throw; }
            }
        }

        /// <summary>
        /// Same pattern as returning to the applicant, except the main record is updated instead of
        /// deleted. Only the single detail row in TableRDPrev is removed.
        /// </summary>
        public static void EXEC_PROC_BACK_TO_PREVIOUS_LEVEL(DataTable TableRM, DataTable TableRDPrev, DataTable TableRDLog)
        {
            using (SqlConnection sqlConn = CtrlDB.DefaultSqlConnection)
            {
                sqlConn.Open();
                SqlTransaction sqlTran = sqlConn.BeginTransaction();
                try
                {
                    DataRow currentRow = TableRDLog.Rows[0];
                    SysTable.sfwRecDtlLog.Insert(ref currentRow, ref sqlTran);

                    currentRow = TableRM.Rows[0];
                    SysTable.sfwRecMain.Update(ref currentRow, ref sqlTran);

                    currentRow = TableRDPrev.Rows[0];
                    SysTable.sfwRecDtl.Delete(ref currentRow, ref sqlTran);

                    sqlTran.Commit();
                }
                catch { throw; }
            }
        }

        /// <summary>
        /// Copies the sfwRecDtl row or rows for one FormID, FormPK and LevelID into sfwRecDtlLog
        /// and gives each copy a new SNo. The INSERT has no column list, so the SELECT order must
        /// match sfwRecDtlLog's column order. The caller passes its own transaction, which lets the
        /// statement see a detail row inserted earlier in that transaction.
        /// </summary>
        private static void EXEC_INSERT_LOG(string FormID, string FormPK, string LevelID, ref SqlTransaction sqlTran)
        {
            SQLScript prog = new SQLScript();
            prog.SQL = "INSERT INTO sfwRecDtlLog";
            prog.SQL = "SELECT ";
            prog.SQL = "FormID";
            prog.SQL = ",FormPK";
            prog.SQL = ",LevelID";
            // SNo is one more than the highest SNo already logged for this FormID and FormPK, at
            // any level. For example, existing SNo 1, 2 and 3 give 4. With no log rows yet,
            // ISNULL(MAX,0)+1 gives 1.
            prog.SQL = ",(SELECT ISNULL(MAX(SNo),0) + 1";
            prog.SQL = "	FROM sfwRecDtlLog";
            prog.SQL = "	WHERE FormID = sfwRecDtl.FormID";
            prog.SQL = "	AND FormPK = sfwRecDtl.FormPK";
            prog.SQL = "	) AS SNo";
            prog.SQL = ",ActID";
            prog.SQL = ",ActName";
            prog.SQL = ",DispBtnText";
            prog.SQL = ",PassFlag";
            prog.SQL = ",PassDate";
            prog.SQL = ",PassDTime";
            prog.SQL = ",PassUserNo";
            prog.SQL = ",PassUserName";
            prog.SQL = ",PassMemo";
            prog.SQL = ",LoginUserNo";
            prog.SQL = ",LoginUserName";
            prog.SQL = ",CreateDTime";
            prog.SQL = ",ClientIP";
            prog.SQL = "FROM sfwRecDtl";
            prog.SQL = "WHERE FormID = @FormID";
            prog.SQL = "AND FormPK = @FormPK";
            prog.SQL = "AND LevelID = @LevelID";

            DBParam dbp = new DBParam();
            dbp.Add("@FormID", FormID);
            dbp.Add("@FormPK", FormPK);
            dbp.Add("@LevelID", LevelID);

            CtrlDB.ExecNonQuery(prog, dbp, ref sqlTran);


        }

        /// <summary>
        /// Does nothing when TableRD is null. Otherwise it updates the main record, inserts the new
        /// detail row, and then logs that same row by its FormID, FormPK and LevelID. The log must
        /// come after the insert so the SELECT inside EXEC_INSERT_LOG finds the row.
        /// </summary>
        public static void EXEC_PROC_APPROVE(DataTable TableRM, DataTable TableRD)
        {
            if (TableRD != null)
            {
                using (SqlConnection sqlConn = CtrlDB.DefaultSqlConnection)
                {
                    sqlConn.Open();
                    SqlTransaction sqlTran = sqlConn.BeginTransaction();
                    try
                    {
                        DataRow currentRow;
                        currentRow = TableRM.Rows[0];
                        SysTable.sfwRecMain.Update(ref currentRow, ref sqlTran);

                        currentRow = TableRD.Rows[0];
                        SysTable.sfwRecDtl.Insert(ref currentRow, ref sqlTran);

                        EXEC_INSERT_LOG(
                            CtrlDataRow.GetVal(ref currentRow, sfwRecDtl.FormID),
                            CtrlDataRow.GetVal(ref currentRow, sfwRecDtl.FormPK),
                            CtrlDataRow.GetVal(ref currentRow, sfwRecDtl.LevelID),
                            ref sqlTran);
                        sqlTran.Commit();
                    }
                    catch { throw; }
                }
            }
        }

        /// <summary>
        /// Same steps as EXEC_PROC_APPROVE, but the null check is on TableRM, so a null TableRM
        /// makes the call do nothing.
        /// </summary>
        public static void EXEC_PROC_SENDING(DataTable TableRM, DataTable TableRD)
        {
            if (TableRM != null)
            {
                using (SqlConnection sqlConn = CtrlDB.DefaultSqlConnection)
                {
                    sqlConn.Open();
                    SqlTransaction sqlTran = sqlConn.BeginTransaction();
                    try
                    {
                        DataRow currentRow;
                        currentRow = TableRM.Rows[0];
                        SysTable.sfwRecMain.Update(ref currentRow, ref sqlTran);

                        currentRow = TableRD.Rows[0];
                        SysTable.sfwRecDtl.Insert(ref currentRow, ref sqlTran);

                        EXEC_INSERT_LOG(
                            CtrlDataRow.GetVal(ref currentRow, sfwRecDtl.FormID),
                            CtrlDataRow.GetVal(ref currentRow, sfwRecDtl.FormPK),
                            CtrlDataRow.GetVal(ref currentRow, sfwRecDtl.LevelID),
                            ref sqlTran);


                        sqlTran.Commit();
                    }
                    catch { throw; }
                }
            }
        }

        /// <summary>
        /// Takes the log row ready-made from the caller instead of building it with
        /// EXEC_INSERT_LOG. It then updates the main record and inserts one detail row in the same
        /// transaction.
        /// </summary>
        public static void EXEC_PROC_DECIDE(DataTable TableRM, DataTable TableRD, DataTable TableRDLog)
        {
            using (SqlConnection sqlConn = CtrlDB.DefaultSqlConnection)
            {
                sqlConn.Open();
                SqlTransaction sqlTran = sqlConn.BeginTransaction();
                try
                {
                    DataRow currentRow;
                    
                    currentRow = TableRDLog.Rows[0];
                    SysTable.sfwRecDtlLog.Insert(ref currentRow, ref sqlTran);

                    currentRow = TableRM.Rows[0];
                    SysTable.sfwRecMain.Update(ref currentRow, ref sqlTran);

                    currentRow = TableRD.Rows[0];
                    SysTable.sfwRecDtl.Insert(ref currentRow, ref sqlTran);

                    sqlTran.Commit();
                }
                catch { throw; }
            }
        }

        /// <summary>
        /// Unlike EXEC_PROC_DECIDE, it writes every row of TableRDLog and TableRD, not just the
        /// first. Either table may be empty, and then its loop inserts nothing. TableRM still needs
        /// a row.
        /// </summary>
        public static void EXEC_PROC_REPLACE_DECIDE(DataTable TableRM, DataTable TableRD, DataTable TableRDLog)
        {
            using (SqlConnection sqlConn = CtrlDB.DefaultSqlConnection)
            {
                sqlConn.Open();
                SqlTransaction sqlTran = sqlConn.BeginTransaction();
                try
                {
                    DataRow currentRow = null;

                    foreach (DataRow row in TableRDLog.Rows)
                    {
                        currentRow = row;
                        SysTable.sfwRecDtlLog.Insert(ref currentRow, ref sqlTran);
                    }

                    currentRow = TableRM.Rows[0];
                    SysTable.sfwRecMain.Update(ref currentRow, ref sqlTran);

                    foreach (DataRow row in TableRD.Rows)
                    {
                        currentRow = row;
                        SysTable.sfwRecDtl.Insert(ref currentRow, ref sqlTran);
                    }
                    sqlTran.Commit();
                }
                catch { throw; }
            }
        }

        /// <summary>
        /// Inserts the payable, rec-top and confirmable-backup rows, then deletes the pending
        /// confirmable row. The delete runs only if TableCFM has a row, and an empty TableCFM just
        /// skips it. The other three tables each need a row.
        /// </summary>
        public static void ConfirmToPayment(DataTable TableRTOP, DataTable TablePAY, DataTable TableCFM,DataTable TableCFMBAK)
        {
            using (SqlConnection sqlConn = CtrlDB.DefaultSqlConnection)
            {
                sqlConn.Open();
                SqlTransaction sqlTran = sqlConn.BeginTransaction();
                try
                {
                    DataRow currentRow;

                    currentRow = TablePAY.Rows[0];
                    SysTable.sfwPayable.Insert(ref currentRow, ref sqlTran);

                    currentRow = TableRTOP.Rows[0];
                    SysTable.sfwRecTop.Insert(ref currentRow, ref sqlTran);

                    currentRow = TableCFMBAK.Rows[0];
                    SysTable.sfwConfirmableBak.Insert(ref currentRow, ref sqlTran);

                    if (TableCFM.Rows.Count > 0)
                    {
                        currentRow = TableCFM.Rows[0];
                        SysTable.sfwConfirmable.Delete(ref currentRow, ref sqlTran);
                    }

                    sqlTran.Commit();
                }
                catch { throw; }
            }
        }

        /// <summary>
        /// Runs the caller's statement through CtrlDB.ExecNonQuery without opening a transaction
        /// here.
        /// </summary>
        public static void ConfirmToPayment(SQLScript prog, DBParam dbp)
        {
            CtrlDB.ExecNonQuery(prog, dbp);
        }
    }
}
