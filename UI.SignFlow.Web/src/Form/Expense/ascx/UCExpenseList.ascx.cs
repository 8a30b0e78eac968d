/*
 * Lists confirmable to-do items for one work user and acts on the row a user picks. LoadList cuts
 * one page out of the list using the pager's row range and binds it to grid. grid_RowCommand later
 * rebuilds the bound data through CT, finds the clicked row by its index and reads CaseID, FormID
 * and FormPK from it. Confirm builds sfwRecTop, sfwPayable and sfwConfirmableBak rows and passes
 * them, with the matching sfwConfirmable rows, to SysOperation.ConfirmToPayment. Expense moves to
 * a pre-expense page with query parameters, and BackToPreviouLevel deletes the to-do and
 * current-level rows and reopens the main record inside one transaction.
 */
using System;
using System.Data;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using TM.Controller;
using TM.ServerControl;
using SELMEREN.SignFlow.DataAccessLayer;
using SELMEREN.SignFlow.DataAccessLayer.ColumnModel;
using SELMEREN.SignFlow.DataAccessLayer.TableModel;
using Sys.BusinessLayer.Info;
using SignFlow.BusinessLayer.Module;
using System.Transactions;

namespace UI.SignFlow.Web.Form.Expense.ascx
{
    public class UCExpenseList : System.Web.UI.UserControl
    {
        protected MessagePanel MessagePanel1;
        protected GridView grid;
        protected PagerStyle1 pager;
        protected HiddenField use;
        protected HiddenField expenseurl;

        #region ComparisonTable
        /// <summary>
        /// A new map is built on every get. It pairs each data column name with the grid key it is
        /// stored under ("CaseID" with "CID", "FormPK" with "K", and so on) and with the column's
        /// type, so that GridCtrl.ToTable can rebuild a DataTable whose row order matches the grid
        /// rows.
        /// </summary>
        protected ComparisonTable CT
        {
            get
            {
                ComparisonTable CT = new ComparisonTable();
                CT.Add("CaseID"  , "CID", DataType.Integer);
                CT.Add("FormID"  , "FID", DataType.String);
                CT.Add("FormPK"  , "K"  , DataType.String);
                CT.Add("請購編號", "Num", DataType.String);
                CT.Add("說明"    , "Descript", DataType.String);
                return CT;
            }
        }
        #endregion
     
        /// <summary>
        /// Counts only the rows bound on the current page, not the total that LoadList gives the
        /// pager.
        /// </summary>
        public int RecordCount
        {
            get { return grid.Rows.Count; }
        }
        protected void grid_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            if (e.CommandName == "Confirm")
            {
                // The button's NamingContainer is its GridViewRow, and that row's RowIndex is used
                // as the index into the table rebuilt from the grid, so both must hold the same
                // page in the same order.
                GridViewRow ConfirmGVRow = (GridViewRow)((Button)e.CommandSource).NamingContainer;
                DataTable GVDataSource = CtrlWebControl.GridCtrl.ToTable(ref grid, CT);
                DataRow TagetRow = GVDataSource.Rows[ConfirmGVRow.RowIndex];

                // int.Parse throws a FormatException if the stored CaseID is empty or not numeric.
                int CaseID = int.Parse(CtrlDataRow.GetVal(ref TagetRow, "CaseID"));
                string FormID = CtrlDataRow.GetVal(ref TagetRow, "FormID");
                string FormPK = CtrlDataRow.GetVal(ref TagetRow, "FormPK");
                // The name of the CONFIRMABLE enum member becomes the FormID of the new sfwRecTop
                // row and the NewFormID of the backup row, while the form's own FormID is kept in
                // sfwPayable and in the backup's FormID.
                string FormT = SignFlowForm.CONFIRMABLE.ToString();

                #region 檢查是否已經確認過，若已執行過確認動作，則不能再執行
                // Both lookups use the same CaseID, FormID and FormPK. The sfwConfirmable rows are
                // passed on to ConfirmToPayment further down, and the sfwPayable table checks for
                // a repeat here and then receives the new row.
                DataTable sfwConfirmableDT = SysTable.sfwConfirmable.GetDataRow(CaseID, FormID, FormPK);
                DataTable sfwPayableDT = SysTable.sfwPayable.GetDataRow(CaseID, FormID, FormPK);

                // An existing sfwPayable row for this case and form means confirmation has already
                // been done, so the user is told and the page is refreshed.
                if (sfwPayableDT.Rows.Count > 0)
                {
                    MessagePanel1.Show("您已經執行過確認核銷，請勿重複執行。", MessagePanelIcon.Information);
                    CtrlPage.Refresh();
                }
                #endregion 檢查是否已經確認過，若已執行過確認動作，則不能再執行
               
                //待辦事項的資料顯示均使用 RecordMain 的資料(最符合需求與概念執行)
                DataTable sfwRecMainDT = SysTable.sfwRecMain.GetDataRow(FormID, FormPK);
                // Rows[0] assumes that sfwRecMain holds a record for FormID and FormPK; with none,
                // an IndexOutOfRangeException is thrown before anything is written.
                DataRow sfwRecMainRow = sfwRecMainDT.Rows[0];

                // EmptyTable supplies the sfwRecTop schema with no rows, so the one new row built
                // here is the only one passed on.
                DataTable sfwRecTopDT = SysTable.sfwRecTop.EmptyTable;
                DataRow newsfwRecTopRow = sfwRecTopDT.NewRow();
                CtrlDataRow.SetVal(ref newsfwRecTopRow, sfwRecTop.CaseID  , CaseID  );

                #region 由於原本表格是帶 CaseID 去做 MAX ，因此也比照換成此方式，而不是透過關卡的 No
                // The next sequence number is taken per CaseID: when the case's highest SNo is 3
                // the query returns 4, and when the case has no rows ISNULL turns the NULL maximum
                // into 0 and the query returns 1.
                string cmdTxt = "SELECT ISNULL(MAX(SNo),0)+1 FROM sfwRecTop WHERE CaseID = @CaseID";
                SQLScript sqlStr = new SQLScript();
                DBParam cmdParam = new DBParam();
                sqlStr.SQL = cmdTxt;
                cmdParam.Add("@CaseID", CaseID);
                DataTable dt = TM.Controller.CtrlDB.ExecQuery(sqlStr, cmdParam);
                
                #endregion
                // An aggregate with no GROUP BY returns one row, so the parsed value is normally
                // used. short.Parse throws an OverflowException above 32767.
                short SNo = 0;
                if (dt.Rows.Count > 0)
                    SNo = short.Parse(dt.Rows[0][0].ToString());

                CtrlDataRow.SetVal(ref newsfwRecTopRow, sfwRecTop.SNo     , SNo     );
                CtrlDataRow.SetVal(ref newsfwRecTopRow, sfwRecTop.FormID  , FormT   );
                CtrlDataRow.SetVal(ref newsfwRecTopRow, sfwRecTop.FormPK  , FormPK  );
                sfwRecTopDT.Rows.Add(newsfwRecTopRow);

                //由確認轉核銷過程中，系統沒有呈現該筆資料
                DataTable sfwConfirmableBakDT = SysTable.sfwConfirmableBak.EmptyTable;
                // The backup row keeps the form's original FormID and FormPK next to the
                // CONFIRMABLE name as NewFormID and the same FormPK as NewFormPK. It takes the
                // same copied and execution values as the sfwPayable row below.
                DataRow sfwConfirmableBakRow = sfwConfirmableBakDT.NewRow();
                CtrlDataRow.SetVal(ref sfwConfirmableBakRow, sfwConfirmableBak.CaseID   , CaseID   );
                CtrlDataRow.SetVal(ref sfwConfirmableBakRow, sfwConfirmableBak.NewFormID, FormT    );
                CtrlDataRow.SetVal(ref sfwConfirmableBakRow, sfwConfirmableBak.FormPK   , FormPK  );
                CtrlDataRow.SetVal(ref sfwConfirmableBakRow, sfwConfirmableBak.NewFormPK, FormPK  );
                CtrlDataRow.SetVal(ref sfwConfirmableBakRow, sfwConfirmableBak.FormID   , FormID  );
                // Form number, description and creator data are copied from sfwRecMain, while
                // execution time and user come from the clock and the logged-in session.
                CtrlDataRow.SetVal(ref sfwConfirmableBakRow, sfwPayable.FormNumber      , CtrlDataRow.GetObject(ref sfwRecMainRow, sfwRecMain.FormNumber));
                CtrlDataRow.SetVal(ref sfwConfirmableBakRow, sfwPayable.Descript        , CtrlDataRow.GetObject(ref sfwRecMainRow, sfwRecMain.Descript));
                CtrlDataRow.SetVal(ref sfwConfirmableBakRow, sfwPayable.CreateUserNo    , CtrlDataRow.GetObject(ref sfwRecMainRow, sfwRecMain.CreateUserNo));
                CtrlDataRow.SetVal(ref sfwConfirmableBakRow, sfwPayable.CreateUserName  , CtrlDataRow.GetObject(ref sfwRecMainRow, sfwRecMain.CreateUserName));
                CtrlDataRow.SetVal(ref sfwConfirmableBakRow, sfwPayable.CreateDTime     , CtrlDataRow.GetObject(ref sfwRecMainRow, sfwRecMain.CreateDTime));
                CtrlDataRow.SetVal(ref sfwConfirmableBakRow, sfwPayable.ExecDTime       , DateTime.Now);
                CtrlDataRow.SetVal(ref sfwConfirmableBakRow, sfwPayable.ExecUserNo      , SysSessions.login_UserSysNo);
                CtrlDataRow.SetVal(ref sfwConfirmableBakRow, sfwPayable.ExecUserName    , SysSessions.login_UserName);
                sfwConfirmableBakDT.Rows.Add(sfwConfirmableBakRow);
                // NewRow on the table returned by the earlier lookup gives the new sfwPayable row
                // that table's schema, and the row is added to the same table.
                DataRow sfwPayableRow = sfwPayableDT.NewRow();
                CtrlDataRow.SetVal(ref sfwPayableRow, sfwPayable.CaseID        , CaseID   );
                CtrlDataRow.SetVal(ref sfwPayableRow, sfwPayable.FormID        , FormID   );
                CtrlDataRow.SetVal(ref sfwPayableRow, sfwPayable.FormPK        , FormPK   );
                CtrlDataRow.SetVal(ref sfwPayableRow, sfwPayable.FormNumber    , CtrlDataRow.GetObject(ref sfwRecMainRow, sfwRecMain.FormNumber));
                CtrlDataRow.SetVal(ref sfwPayableRow, sfwPayable.Descript      , CtrlDataRow.GetObject(ref sfwRecMainRow, sfwRecMain.Descript));
                CtrlDataRow.SetVal(ref sfwPayableRow, sfwPayable.CreateUserNo  , CtrlDataRow.GetObject(ref sfwRecMainRow, sfwRecMain.CreateUserNo));
                CtrlDataRow.SetVal(ref sfwPayableRow, sfwPayable.CreateUserName, CtrlDataRow.GetObject(ref sfwRecMainRow, sfwRecMain.CreateUserName));
                CtrlDataRow.SetVal(ref sfwPayableRow, sfwPayable.CreateDTime   , CtrlDataRow.GetObject(ref sfwRecMainRow, sfwRecMain.CreateDTime));
                CtrlDataRow.SetVal(ref sfwPayableRow, sfwPayable.ExecDTime     , DateTime.Now);
                CtrlDataRow.SetVal(ref sfwPayableRow, sfwPayable.ExecUserNo    , SysSessions.login_UserSysNo);
                CtrlDataRow.SetVal(ref sfwPayableRow, sfwPayable.ExecUserName  , SysSessions.login_UserName);
                sfwPayableDT.Rows.Add(sfwPayableRow);

                // All four tables go in one call: the new sfwRecTop, sfwPayable and backup rows,
                // and the sfwConfirmable rows found for this case.
                SysOperation.ConfirmToPayment(sfwRecTopDT, sfwPayableDT, sfwConfirmableDT, sfwConfirmableBakDT);

                MessagePanel1.Show("已完成核銷確認。", MessagePanelIcon.Information);
                CtrlPage.Refresh();
            }
            else if ( e.CommandName == "Expense" ) {
                // Reads the clicked row in the same way as Confirm, and also reads 請購編號 so the
                // target page can show the form number.
                GridViewRow ConfirmGVRow = (GridViewRow)((Button)e.CommandSource).NamingContainer;
                DataTable GVDataSource = CtrlWebControl.GridCtrl.ToTable(ref grid, CT);
                DataRow TagetRow = GVDataSource.Rows[ConfirmGVRow.RowIndex];

                int CaseID = int.Parse(CtrlDataRow.GetVal(ref TagetRow, "CaseID"));
                string FormID = CtrlDataRow.GetVal(ref TagetRow, "FormID");
                string FormPK = CtrlDataRow.GetVal(ref TagetRow, "FormPK");
                string FormNumber = CtrlDataRow.GetVal(ref TagetRow, "請購編號");

                WebParam Params = new WebParam();
                Params.Add( "CID", CaseID );
                Params.Add( "FID", FormID );
                Params.Add( "PK" , FormPK  );
                //----新增部份，因為該畫面要在同一份 cs 有不一樣角色的表單抬頭編號----
                Params.Add("FN" , FormNumber );
                // The same form number is sent both as FN and as acmWordNum.
                Params.Add("acmWordNum", FormNumber);
                //----------------------------------------------------------
                Params.Add("flow", "PrePay");
                Params.Add("type", "S");
                // When the hidden field use holds "1", the target is expenseurl under the site
                // root; any other value goes to PreExpense.aspx under
                // SysModule.SignFlowAbsoluteUri. In both cases flow=PrePay and type=S are sent.
                if (use.Value == "1")
                {
                    CtrlPage.Go(CtrlPage.GetHttpRootPath() + expenseurl.Value, Params);
                }
                else
                {
                    CtrlPage.Go(SysModule.SignFlowAbsoluteUri + "PreExpense.aspx", Params);
                }
            }
            else if (e.CommandName == "BackToPreviouLevel")
            {
                // Undoes the step that made this row confirmable. All reads happen before the
                // transaction starts, and the main record's flags are changed only in memory until
                // Update runs.
                GridViewRow ConfirmGVRow = (GridViewRow)((Button)e.CommandSource).NamingContainer;
                DataTable GVDataSource = CtrlWebControl.GridCtrl.ToTable(ref grid, CT);
                DataRow TagetRow = GVDataSource.Rows[ConfirmGVRow.RowIndex];

                int CaseID = int.Parse(CtrlDataRow.GetVal(ref TagetRow, "CaseID"));
                string FormID = CtrlDataRow.GetVal(ref TagetRow, "FormID");
                string FormPK = CtrlDataRow.GetVal(ref TagetRow, "FormPK");

                //清空待辦事項
                DataTable sfwConfirmableDT = SysTable.sfwConfirmable.GetDataRow(CaseID, FormID, FormPK);
                // The current level ID selects the one sfwRecDtl row to delete, the progress row
                // of the last level reached.
                string LastLV = SysModule.GetCurrentLevelID(FormID, FormPK);

                //清空進度
                DataTable sfwRecDtlDT = SysTable.sfwRecDtl.GetDataRow(FormID, FormPK, LastLV);

                //確認進度到最後關卡
                DataTable sfwRecMainDT = SysTable.sfwRecMain.GetDataRow(FormID, FormPK);
                DataRow sfwRecMainRow = sfwRecMainDT.Rows[0];

                //視其存在有二筆以上的人呈現，故
                CtrlDataRow.SetVal(ref sfwRecMainRow, sfwRecMain.FinishFlag, "0");
                CtrlDataRow.SetVal(ref sfwRecMainRow, sfwRecMain.ExecFlag, "0");

                // Deletes, update and the synchronising page call share one TransactionScope.
                // Leaving without ts.Complete, whether from an exception or from an empty Rows[0],
                // rolls back work on connections enlisted in the scope.
                using (TransactionScope ts = new TransactionScope())
                {
                    try
                    {
                        // An empty sfwConfirmable or sfwRecDtl result throws here, and the outer
                        // catch shows the exception message instead of the success text.
                        DataRow sfwConfirmableRow = sfwConfirmableDT.Rows[0];
                        SysTable.sfwConfirmable.Delete(ref sfwConfirmableRow);
                        DataRow sfwRecDtlRow = sfwRecDtlDT.Rows[0];
                        SysTable.sfwRecDtl.Delete(ref sfwRecDtlRow);
                        SysTable.sfwRecMain.Update(ref sfwRecMainRow);

                        string PhysicalPath = Request.PhysicalPath;

                        WebParam webParam = new WebParam();
                        // CaseID is looked up again through SysModule.GetCaseID from FormID and
                        // FormPK instead of reusing the grid's value.
                        webParam.Add(SysModule.CASE_ID_NAME, SysModule.GetCaseID(FormID, FormPK));
                        webParam.Add(SysModule.FORM_ID_NAME, FormID);
                        webParam.Add(SysModule.FORM_PK_NAME, FormPK);

                        string AddMessage = string.Empty;
                        string aspxPath = "UI.SignFlow.Web/Procs/SyncApply/Default.aspx";
                        // The path is a fixed non-empty literal, so only the File.Exists check
                        // decides whether the synchronising page runs.
                        if (aspxPath.Trim().Length > 0)
                        {
                            aspxPath = Server.MapPath("~/" + aspxPath);
                            if (File.Exists(aspxPath))
                            {
                                try
                                {
                                    // Server.Execute runs the page inside this request, under the
                                    // same transaction scope. The path is made relative to the
                                    // current page's physical path, and the case, form and key
                                    // values go in the query string.
                                    Server.Execute(
                                        SysModule.GetRelativePath(PhysicalPath, aspxPath)
                                        + "?" + webParam.ToString());
                                    
                                }
                                catch
                                {
                                    // Rethrowing sends a failure of the executed page to the outer
                                    // catch, so ts.Complete is skipped.
                                    throw;
                                }
                            }
                        }

                        ts.Complete();
                        MessagePanel1.Show("退上一關動作完成。", MessagePanelIcon.Information);
                    }
                    catch (Exception ex)
                    {
                        MessagePanel1.Show(ex.Message, MessagePanelIcon.Error);
                    }
                }

                // The refresh runs whether the transaction completed or not, after the message has
                // been set.
                CtrlPage.Refresh();
            }
           
        }
        //將 Load 動作單獨執行
        //----------------------------------------------
        public void LoadList(int usrNo)
        {
            // The pager's first and last RowID bound the page. With BeginRowID 11, EndRowID 20 and
            // 25 matching items, rows 11 to 20 are returned and each of them carries RecordCount
            // 25.
            int BeginRowID = pager.BeginRowID;
            int EndRowID   = pager.EndRowID;

            //依 BeginRowID 與 EndRowID 取資料
            SQLScript sqlStr = new SQLScript();
            DBParam paramStr = new DBParam();

            //"記錄數"改為最後一筆的 RowID "總筆數"
            sqlStr.SQL = "SELECT";
            // The fragments build a two-statement script. The first numbers each confirmable item
            // of @WorkUserNo with an IDENTITY RowID into #TB, and the second returns the rows in
            // the page range with the total count of #TB as the first column.
            sqlStr.SQL  = "IDENTITY(INT,1,1) AS RowID";
            sqlStr.SQL  = ",CFM.CaseID";
            sqlStr.SQL  = ",CFM.FormID";
            sqlStr.SQL  = ",CFM.FormPK";
            sqlStr.SQL  = ",(SELECT FormName FROM sfwForm WHERE FormID = CFM.FormID) AS '表單名稱'";
            sqlStr.SQL  = ",CFM.WorkUserName AS '承辦人'";
            sqlStr.SQL  = ",CFM.FormNumber AS '請購編號'";
            sqlStr.SQL  = ",CFM.Descript AS '說明'";
            sqlStr.SQL  = ",CFM.CreateDTime AS '流程開始時間'";
            sqlStr.SQL  = ",RM.ExecUserName AS '決行人'";
            sqlStr.SQL  = ",RM.ExecDTime AS '決行時間'";
            //--加入檢查前手鍵入請款資料卡 檢查 CFM.REsult = sfwConfirmable，而出現的待辦事項，因為有現有的流程為 表單->待辦事項->SR，實際上有待辦事項可執行，故列冊
            sqlStr.SQL  = ",(CASE WHEN (SElECT COUNT(*) FROM actPayVisa WHERE LTRIM(acmYear) + ':' + LTRIM(acmNo) = RM.FormPK AND ISNULL(acvPrePayFlag,'0') = '0' ) > 0 THEN CONVERT(BIT,0)";
            sqlStr.SQL  = "\tELSE CONVERT(BIT,1)";
            sqlStr.SQL  = "\tEND) AS EnableConfirm";
            //--增加表單類型為請差旅時，做進一步判斷 (採低耦合性)，因國外差旅需要進行填前手鍵入
            //表單填寫頁面出現前手鍵入請款資料卡步驟按鍵
            sqlStr.SQL  = string.Format(",(CASE WHEN RM.FormID IN('{0}','{1}','{2}') ", SignFlowForm.WorkingForm.ToString()
                                                                                       , SignFlowForm.Trip0Form.ToString()
                                                                                       , SignFlowForm.Trip1Form.ToString() );
            sqlStr.SQL  = string.Format("\t\tOR (RM.FormID = '{0}' ", SignFlowForm.NationalTripForm.ToString());
            sqlStr.SQL  = "\t\t\tAND ((SELECT COUNT(*) FROM actMain WHERE LTRIM(acmYear) + ':' + LTRIM(acmNo) = RM.FormPK AND acmKidNum = 'Trl2') > 0)--Trl2 => 國外差旅";
            sqlStr.SQL  = "\t\t)";
            sqlStr.SQL  = "\t THEN CONVERT(BIT,1) ELSE CONVERT(BIT,0) END) AS EnablePrexpense ";
            sqlStr.SQL  = "INTO #TB";
            // Inner join: a confirmable item with no sfwRecMain row for the same FormID and FormPK
            // is not listed.
            sqlStr.SQL  = "FROM sfwConfirmable CFM JOIN sfwRecMain RM";
            sqlStr.SQL  = "\tON CFM.FormID = RM.FormID";
            sqlStr.SQL  = "\tAND CFM.FormPK = RM.FormPK";
            sqlStr.SQL  = "WHERE RM.WorkUserNo = @WorkUserNo";
            sqlStr.SQL  = "SELECT (SELECT COUNT(*) FROM #TB) AS RecordCount,* FROM #TB";
            sqlStr.SQL  = "WHERE RowID BETWEEN @BeginRowID AND @EndRowID";

            paramStr.Add("@BeginRowID", BeginRowID);
            paramStr.Add("@EndRowID", EndRowID);
            paramStr.Add("@WorkUserNo", usrNo);

            DataTable dtb = CtrlDB.ExecQuery(sqlStr, paramStr);

            // The grid is bound with every column returned, including RowID, RecordCount and the
            // two enable flags.
            CtrlWebControl.GridCtrl.SetDataSourceAndBind(ref grid, dtb);
            int RecordCount = 0;
            // The total sits in the first column of every returned row; if the page range returns
            // no rows, or the value does not parse, 0 is kept.
            if (dtb.Rows.Count > 0) int.TryParse(dtb.Rows[0][0].ToString(), out RecordCount);
            pager.RecordCount = RecordCount;

        }
        //----------------------------------------------
    }
}
