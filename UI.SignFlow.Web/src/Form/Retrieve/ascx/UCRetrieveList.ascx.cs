/*
 * Lists the request-stage cases the signed-in user decided and lets a row be sent back one sign
 * level. LoadList binds one page from a temporary table with a running RowID and the total count
 * on each row. A row's button raises grid_RowCommand, which rebuilds the bound rows as a DataTable
 * through CT. It then deletes the case's confirmable row and current detail row, reopens the main
 * record and runs the sync page, all inside one TransactionScope, before refreshing the page.
 */
namespace UI.SignFlow.Web.Form.Retrieve.ascx
{
    using System;
    using System.Data;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using System.Web.UI.HtmlControls;
    using TM.Controller;
    using TM.ServerControl;
    using Sys.BusinessLayer.Info;
    using global::SignFlow.BusinessLayer.Module;
    using SELMEREN.SignFlow.DataAccessLayer.ColumnModel;
    using SELMEREN.SignFlow.DataAccessLayer.TableModel;

    public class UCRetrieveList : System.Web.UI.UserControl
    {
        protected MessagePanel MessagePanel1;
        protected GridView grid;
        protected PagerStyle1 pager;
        protected HiddenField use;
        protected HiddenField expenseurl;

        /// <summary>
        /// Built afresh on every read; it pairs the columns the row command reads, such as CaseID,
        /// FormID and FormPK, with short keys and types for GridCtrl.ToTable.
        /// </summary>
        protected ComparisonTable CT
        {
            get
            {
                ComparisonTable ct = new ComparisonTable();
                ct.Add("CaseID", "CID", DataType.Int);
                ct.Add("FormID", "FID", DataType.Varchar);
                ct.Add("FormPK", "K", DataType.Varchar);
                ct.Add("請購編號", "Num", DataType.Varchar);
                ct.Add("說明", "Descript", DataType.Varchar);
                return ct;
            }
        }

        /// <summary>
        /// Counts only the grid rows on the current page, not the total given to the pager.
        /// </summary>
        public int RecordCount
        {
            get
            {
                return grid.Rows.Count;
            }
        }

        protected void grid_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            // The string must match the button's CommandName exactly as written in the markup.
            if (e.CommandName == "BackToPreviouLevel")
            {
                GridViewRow myRow = (GridViewRow)((Button)e.CommandSource).NamingContainer;
                DataTable dt = CtrlWebControl.GridCtrl.ToTable(ref grid, CT);
                // The clicked row's index is used directly as the table index, which holds while
                // ToTable keeps the grid's row order.
                DataRow dr = dt.Rows[myRow.RowIndex];
                int CaseID = int.Parse(CtrlDataRow.GetVal(ref dr, "CaseID"));
                string FormID = CtrlDataRow.GetVal(ref dr, "FormID");
                string FormPK = CtrlDataRow.GetVal(ref dr, "FormPK");
                DataTable dc = SysTable.sfwConfirmable.GetDataRow(CaseID, FormID, FormPK);

                // The current level is looked up before anything is deleted, because its detail
                // row is the one removed below.
                string LevelID = SysModule.GetCurrentLevelID(FormID, FormPK);
                DataTable dtl = SysTable.sfwRecDtl.GetDataRow(FormID, FormPK, LevelID);

                DataTable dm = SysTable.sfwRecMain.GetDataRow(FormID, FormPK);
                DataRow row = dm.Rows[0];
                // Setting FinishFlag to "0" also takes the record out of the decide list, which
                // shows only FinishFlag = '1'.
                CtrlDataRow.SetVal(ref row, sfwRecMain.FinishFlag, "0");
                CtrlDataRow.SetVal(ref row, sfwRecMain.ExecFlag, "0");

                using (System.Transactions.TransactionScope ts = new System.Transactions.TransactionScope())
                {
                    try
                    {
                        // An empty lookup makes Rows[0] throw here, inside the try, so the error
                        // goes to the message panel and the scope ends without Complete.
                        DataRow r = dc.Rows[0];
                        SysTable.sfwConfirmable.Delete(ref r);//刪除關卡表(sfwConfirmable)相關資訊
                        DataRow r1 = dtl.Rows[0];
                        SysTable.sfwRecDtl.Delete(ref r1);//刪除流程細節(sfwRecDtl)相關資訊
                        SysTable.sfwRecMain.Update(ref row);//更新流程主檔(sfwRecMain)相關審核資訊
                        string CurrentPath = Request.PhysicalPath;    // 目前正在執行的表單路徑

                        WebParam wp = new WebParam();
                        wp.Add(SysModule.CASE_ID_NAME, SysModule.GetCaseID(FormID, FormPK));
                        wp.Add(SysModule.FORM_ID_NAME, FormID);
                        wp.Add(SysModule.FORM_PK_NAME, FormPK);

                        string Msg = string.Empty;//反白訊息處理

                        // Resolved from the application root; when the file does not exist, the
                        // sync step is skipped and the transaction still completes.
                        string syncpath = "UI.SignFlow.Web/Procs/SyncApply/Default.aspx";

                        if (syncpath.Trim().Length > 0)
                        {
                            syncpath = Server.MapPath("~/" + syncpath);
                            if (System.IO.File.Exists(syncpath))
                            {
                                try
                                {
                                    // Runs the sync page within this request, while the scope is
                                    // still open, with the case ID, form ID and form PK as query
                                    // parameters.
                                    Server.Execute(SysModule.GetRelativePath(CurrentPath, syncpath) + "?" + wp.ToString());
                                }
                                catch
                                {
                                    throw;
                                }
                            }
                        }

                        // Reached only when every step above succeeded; disposing the scope
                        // without Complete aborts the transaction.
                        ts.Complete();
                        MessagePanel1.Show("退上一關動作完成。", MessagePanelIcon.Info);
                    }
                    catch (Exception oe)
                    {
                        MessagePanel1.Show(oe.Message, MessagePanelIcon.Error);
                    }
                }
                // Runs on success and on failure alike.
                CtrlPage.Refresh();
            }
        }

        /// <summary>
        /// usrNo is matched against the main record's ExecUserNo, and only forms whose stage is
        /// named 請示 are included.
        /// </summary>
        public void LoadList(int usrNo)
        {
            #region 列表資訊初始化
            int start = pager.BeginRowID;
            int end = pager.EndRowID;

            SQLScript sql = new SQLScript();
            DBParam param = new DBParam();

            sql.SQL = "SELECT";
            // IDENTITY inside SELECT INTO numbers rows from 1 as they are written to #TB; the page
            // window below filters on that number.
            sql.SQL = "IDENTITY(INT,1,1) AS RowID";
            sql.SQL = ",CFM.CaseID";
            sql.SQL = ",CFM.FormID";
            sql.SQL = ",CFM.FormPK";
            sql.SQL = ",(SELECT FormName FROM sfwForm WHERE FormID = CFM.FormID) AS '表單名稱'";
            sql.SQL = ",CFM.WorkUserName AS '承辦人'";
            sql.SQL = ",CFM.FormNumber AS '請購編號'";
            sql.SQL = ",CFM.Descript AS '說明'";
            sql.SQL = ",CFM.CreateDTime AS '流程開始時間'";
            sql.SQL = ",RM.ExecUserName AS '決行人'";
            sql.SQL = ",RM.ExecDTime AS '決行時間'";
            // FormPK is compared with the text acmYear:acmNo, so acmYear 5 and acmNo 45 match a
            // FormPK of "5:45"; any such row with acvPrePayFlag '1' makes EnableBackToPrevious 0,
            // otherwise it is 1.
            sql.SQL = ",(CASE WHEN (SELECT COUNT(*) FROM actPayVisa WHERE CONVERT(VARCHAR(10),acmYear)+':'+CONVERT(VARCHAR(10),acmNo) = RM.FormPK AND ISNULL(acvPrePayFlag,'0') = '1') > 0 THEN CONVERT(BIT,0)";
            sql.SQL = "	ELSE CONVERT(BIT,1)";
            sql.SQL = "	END) AS EnableBackToPrevious";
            sql.SQL = "INTO #TB";
            sql.SQL = "FROM sfwConfirmable CFM JOIN sfwRecMain RM";
            sql.SQL = "	ON CFM.FormID = RM.FormID";
            sql.SQL = "	AND CFM.FormPK = RM.FormPK";
            sql.SQL = "WHERE RM.ExecUserNo = @ExecUserNo";
            sql.SQL = "AND RM.FormID IN (SELECT FormID FROM sfwForm WHERE StageName = '請示' )--鎖定請示階段的所有表單流程";
            sql.SQL = "SELECT (SELECT COUNT(*) FROM #TB) AS RecordCount,* FROM #TB";
            sql.SQL = "WHERE RowID BETWEEN @BeginRowID AND @EndRowID";
            param.Add("@BeginRowID", start);
            param.Add("@EndRowID", end);
            param.Add("@ExecUserNo", usrNo);

            #endregion

            #region 取出清單資料
            DataTable dt = CtrlDB.ExecQuery(sql, param);
            CtrlWebControl.GridCtrl.SetDataSourceAndBind(ref grid, dt);
            #endregion

            #region 設定可呈現資訊大小
            int RecordCount = 0;

            // Column 0 is RecordCount; with no rows or an unparsable value, the pager gets 0.
            if (dt.Rows.Count > 0) int.TryParse(dt.Rows[0][0].ToString(), out RecordCount);

            pager.RecordCount = RecordCount;
            #endregion


        }
        
    }
}
