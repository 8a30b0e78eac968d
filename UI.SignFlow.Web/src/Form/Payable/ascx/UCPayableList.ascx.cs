/*
 * Lists payable rows from sfwPayable for one pay code as a paged grid, and handles the row buttons
 * that either open a payment page or send a case back one signing level. LoadList runs one SQL
 * batch that copies the matching rows, numbered, into a temporary table. It then returns only the
 * pager's current window plus the total count, which it passes back to the pager. grid_RowCommand
 * rebuilds a table from the bound grid through CT, so CT's column names must match both the grid
 * and the names the handler reads.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using TM.Controller;
using System.Data;
using SignFlow.BusinessLayer.Module;
using Sys.BusinessLayer.Info;
using System.Data.SqlClient;
using SELMEREN.SignFlow.DataAccessLayer.TableModel;
using SELMEREN.SignFlow.DataAccessLayer.ColumnModel;
using SysTable = SELMEREN.SignFlow.DataAccessLayer.TableModel.SysTable;

namespace UI.SignFlow.Web.Form.Payable.ascx
{
    public partial class UCPayableList : System.Web.UI.UserControl
    {
        /// <summary>
        /// Pairs each column the handler reads (CaseID, FormID, FormPK, 請購編號) with a second key and
        /// a type; GridCtrl.ToTable uses these pairs to turn the bound grid back into a DataTable.
        /// A new instance is built on every read.
        /// </summary>
        protected ComparisonTable CT
        {
            get
            {
                var nCT = new ComparisonTable();
                nCT.Add("CaseID", "CID", DataType.Int32);
                nCT.Add("FormID", "FID", DataType.String);
                nCT.Add("FormPK", "K", DataType.String);
                nCT.Add("請購編號", "Num", DataType.String);
                nCT.Add("說明", "Descript", DataType.String);
                return nCT;
            }
        }

        /// <summary>
        /// Finds the clicked row through the button's naming container and uses its index to pick
        /// the same row from the table rebuilt from the grid. This works as long as the grid's rows
        /// and the rebuilt table's rows are in the same order.
        /// </summary>
        protected void grid_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            if (e.CommandName == "Pay" || e.CommandName == "View")
            {
                var row = (GridViewRow)((Button)e.CommandSource).NamingContainer;
                System.Data.DataTable dt = TM.Controller.CtrlWebControl.GridCtrl.ToTable(ref grid, CT);
                System.Data.DataRow dr = dt.Rows[row.RowIndex];
                // int.Parse throws if the CaseID cell is empty or not numeric.
                var caseID = int.Parse(CtrlDataRow.GetVal(ref dr, "CaseID"));
                var formID = CtrlDataRow.GetVal(ref dr, "FormID");
                var formPK = CtrlDataRow.GetVal(ref dr, "FormPK");
                var formNumber = CtrlDataRow.GetVal(ref dr, "請購編號");
                var formType = "";
                // The form type is the text before the first underscore; for example, an ID of
                // ABC_1 gives ABC, and an ID with no underscore leaves the type empty.
                if (formID.IndexOf('_') != -1) formType = formID.Substring(0, formID.IndexOf('_'));
                WebParam nParam = new WebParam(true);
                nParam.Add("CID", caseID);
                nParam.Add("FID", formID);
                nParam.Add("PK", formPK);
                // FN and acmWordNum carry the same form number to the target page.
                nParam.Add("FN", formNumber);
                nParam.Add("acmWordNum", formNumber);
                nParam.Add("FT", formType);
                nParam.Add("flow", "MixPay");


                // View opens the record read-only as type R; Pay opens it as type S and also sets
                // datastatus=add so the target page starts a new entry.
                if (e.CommandName == "View")
                {
                    nParam.Add("type", "R");
                }
                else
                {
                    nParam.Add("type", "S");
                }
                if (e.CommandName == "Pay")
                {
                    nParam.Add("datastatus", "add");
                }
                // When the hidden field use holds 1, navigation goes to the relative URL in payurl
                // under the site root; any other value goes to Payment.aspx under the sign-flow
                // base URI.
                if (use.Value == "1")
                {
                    CtrlPage.Go(CtrlPage.GetHttpRootPath() + payurl.Value, nParam);
                }
                else
                {
                    CtrlPage.Go(SysModule.SignFlowAbsoluteUri + "Payment.aspx", nParam);
                }
            }
            else if (e.CommandName == "BackToPreviouLevel")
            {
                // Going back a level re-reads the same row, then loads the case's top record in
                // 始辦中 status; Rows[0] throws if there is none.
                var row = (GridViewRow)((Button)e.CommandSource).NamingContainer;
                System.Data.DataTable dt = TM.Controller.CtrlWebControl.GridCtrl.ToTable(ref grid, CT);
                System.Data.DataRow dr = dt.Rows[row.RowIndex];
                var caseID = int.Parse(CtrlDataRow.GetVal(ref dr, "CaseID"));
                var formID = CtrlDataRow.GetVal(ref dr, "FormID");
                var formPK = CtrlDataRow.GetVal(ref dr, "FormPK");

                // 取得簽核關卡資料
                DataTable dtTop = SysTable.sfwRecTop.GetDataTable(caseID, (short)CaseStatus.始辦中);
                DataRow drTop = dtTop.Rows[0];

                String strNextFormID;
                String strNextFormPK;
                strNextFormID = CtrlDataRow.GetVal(ref drTop, sfwRecTop.FormID);
                strNextFormPK = CtrlDataRow.GetVal(ref drTop, sfwRecTop.FormPK);
                // A normal next form is reopened: its finish and exec flags are cleared, its
                // current-level detail is removed and the payable row is deleted. When the top
                // record points at CONFIRMABLE, the confirmable entry is restored from its backup
                // instead.
                if (strNextFormID != SignFlowForm.CONFIRMABLE.ToString())
                {
                    // Rows[0] here and on dtRecDetail assume the next form still has a main record
                    // and a detail row for its current level.
                    DataTable dtRecMain = SysTable.sfwRecMain.GetDataRow(strNextFormID, strNextFormPK);
                    DataRow drRecMain = dtRecMain.Rows[0];
                    CtrlDataRow.SetVal(ref drRecMain, sfwRecMain.FinishFlag, "0");
                    CtrlDataRow.SetVal(ref drRecMain, sfwRecMain.ExecFlag, "0");
                    String strLevelID = SysModule.GetCurrentLevelID(strNextFormID, strNextFormPK);
                    DataTable dtRecDetail = SysTable.sfwRecDtl.GetDataRow(strNextFormID, strNextFormPK, strLevelID);
                    SQLScript nDB = new SQLScript();// 資料庫
                    DBParam nParam = new DBParam();//參數

                    // The DELETE spans four assignments; its keys come from the clicked payable
                    // row, not from the next form.
                    nDB.SQL = "DELETE FROM sfwPayable";
                    nDB.SQL = "WHERE CaseID = @CaseID";
                    nDB.SQL = "AND FormID = @FormID";
                    nDB.SQL = "AND FormPK = @FormPK";
                    nParam.Clear();
                    nParam.Add("@CaseID", caseID);
                    nParam.Add("@FormID", formID);
                    nParam.Add("@FormPK", formPK);
                    // The detail delete, the main-record update and the payable delete share one
                    // transaction. Commit is reached only if all three succeed; any exception is
                    // rethrown to the caller.
                    using (SqlConnection mConn = CtrlDB.DefaultSqlConnection)
                    {
                        mConn.Open();
                        var mTrans = mConn.BeginTransaction();
                        try
                        {
                            DataRow drRecDetail = dtRecDetail.Rows[0];
                            SysTable.sfwRecDtl.Delete(ref drRecDetail, ref mTrans);
                            SysTable.sfwRecMain.Update(ref drRecMain, ref mTrans);
                            CtrlDB.ExecNonQuery(nDB, nParam, ref mTrans);
                            mTrans.Commit();
                        }
                        catch (Exception)
                        {
                            throw;
                        }
                    }
                }
                else
                {
                    // This batch copies the backed-up row from sfwConfirmableBak into
                    // sfwConfirmable, deletes that backup, then deletes the payable row. The
                    // backup is matched by the next form's ID and key from the top record, while
                    // the payable delete uses the clicked row's keys.
                    SQLScript nDB = new SQLScript();
                    nDB.SQL = "INSERT INTO sfwConfirmable";
                    nDB.SQL = "SELECT CaseID";
                    nDB.SQL = ",FormID";
                    nDB.SQL = ",FormPK";
                    nDB.SQL = ",WorkUserNo";
                    nDB.SQL = ",WorkUserName";
                    nDB.SQL = ",FormNumber";
                    nDB.SQL = ",Descript";
                    nDB.SQL = ",Memo";
                    nDB.SQL = ",CreateDTime";
                    nDB.SQL = ",CreateUserNo";
                    nDB.SQL = ",CreateUserName";
                    nDB.SQL = "FROM sfwConfirmableBak";
                    nDB.SQL = "WHERE CaseID = @CaseID";
                    nDB.SQL = "AND NewFormID = @NewFormID";
                    nDB.SQL = "AND NewFormPK = @NewFormPK";
                    nDB.SQL = "DELETE FROM sfwConfirmableBak";
                    nDB.SQL = "WHERE CaseID = @CaseID";
                    nDB.SQL = "AND NewFormID = @NewFormID";
                    nDB.SQL = "AND NewFormPK = @NewFormPK";
                    nDB.SQL = "DELETE FROM sfwPayable";
                    nDB.SQL = "WHERE CaseID = @CaseID";
                    nDB.SQL = "AND FormID = @FormID";
                    nDB.SQL = "AND FormPK = @FormPK";
                    DBParam nParam = new DBParam();
                    nParam.Add("@CaseID", caseID);
                    nParam.Add("@NewFormID", strNextFormID);
                    nParam.Add("@NewFormPK", strNextFormPK);
                    nParam.Add("@FormID", formID);
                    nParam.Add("@FormPK", formPK);
                    using (SqlConnection mConn = CtrlDB.DefaultSqlConnection)
                    {
                        mConn.Open();
                        var mTrans = mConn.BeginTransaction();
                        try
                        {
                            // The top record is deleted inside the same transaction as the restore
                            // batch, so both take effect together.
                            SysTable.sfwRecTop.Delete(ref drTop, ref mTrans);
                            CtrlDB.ExecNonQuery(nDB, nParam, ref mTrans);
                            mTrans.Commit();
                        }
                        catch (Exception)
                        {
                            throw;
                        }
                    }
                }
                // Both branches end here with a confirmation message and a page refresh, which
                // reloads the list.
                MessagePanel1.Show("退上一關動作完成。", TM.ServerControl.MessagePanelIcon.Information);
                CtrlPage.Refresh();
            }

        }

        /// <summary>
        /// Fills the grid with one page of payable rows for payCode. The window comes from the
        /// pager: for rows 11 to 20, the final SELECT returns those ten rows of #TB, each carrying
        /// the total row count of #TB in its first column, RecordCount.
        /// </summary>
        public void LoadList(string payCode)
        {
            int BeginRowID = pager.BeginRowID;
            int EndRowID = pager.EndRowID;
            SQLScript nDB = new SQLScript();
            DBParam nParam = new DBParam();
            nDB.SQL = "SELECT";
            // IDENTITY inside SELECT INTO numbers the copied rows 1, 2, 3 and so on in #TB; the
            // RowID window below depends on this numbering.
            nDB.SQL = "IDENTITY(INT,1,1) AS RowID";
            nDB.SQL = ",*";
            nDB.SQL = "INTO #TB";
            nDB.SQL = "FROM (SELECT";
            nDB.SQL = "	P.CaseID";
            nDB.SQL = "	,P.FormID";
            nDB.SQL = "	,P.FormPK";
            nDB.SQL = "	,(SELECT FormName FROM sfwForm WHERE FormID = P.FormID) AS '表單名稱'";
            nDB.SQL = "	,P.WorkUserName AS '承辦人'";
            nDB.SQL = "	,P.FormNumber AS '請購編號'";
            nDB.SQL = "	,P.Descript AS '說明'";
            nDB.SQL = "	,P.CreateDTime AS '確認核銷時間'";
            // IsEnable is 0, which blocks going back a level, in two cases. The first is when any
            // actPayVisa, actVisa1 or actVisa2 row has a year:number key starting with this
            // FormPK. The second is when an unfinished PAYMENT flow's FormPK starts with this
            // FormPK, after dropping its last character when it is longer than 7. Otherwise
            // IsEnable is 1.
            nDB.SQL = "	,(CASE WHEN (";
            nDB.SQL = "			SELECT SUM(CNT) FROM(";
            nDB.SQL = "				SELECT COUNT(*) AS CNT";
            nDB.SQL = "				FROM actPayVisa";
            nDB.SQL = "				WHERE LTRIM(acmYear) + ':' + LTRIM(acmNo) LIKE P.FormPK + '%'";
            nDB.SQL = "			UNION ALL";
            nDB.SQL = "				SELECT COUNT(*) AS CNT";
            nDB.SQL = "				FROM actVisa1";
            nDB.SQL = "				WHERE LTRIM(acmYear) + ':' + LTRIM(acmNo) LIKE P.FormPK + '%'";
            nDB.SQL = "			UNION ALL";
            nDB.SQL = "				SELECT COUNT(*) AS CNT";
            nDB.SQL = "				FROM actVisa2";
            nDB.SQL = "				WHERE LTRIM(acmYear) + ':' + LTRIM(acmNo) LIKE P.FormPK + '%'";
            nDB.SQL = "			)TB";
            nDB.SQL = "		) > 0 THEN CONVERT(BIT,0)--Disabled(不可退上一關)";
            nDB.SQL = "        WHEN (SELECT COUNT(*) FROM sfwRecMain WHERE  FormID = 'PAYMENT' AND FinishFlag <> '1' and ExecFlag <> '1' and case when len(FormPK) > 7 then substring(FormPK,1,len(FormPK)-1) else FormPK end  LIKE P.FormPK + '%') >0 THEN CONVERT(BIT,0)--Disabled(不可退上一關) ";
            nDB.SQL = "		ELSE CONVERT(BIT,1)--Enabled(可以退上一關)";
            nDB.SQL = "	END) AS IsEnable";
            nDB.SQL = "	FROM sfwPayable P";
            nDB.SQL = "	WHERE 1 = 1";
            // Rows are left out when FormPK equals a year:number or year:number:payYear:payNo key
            // in actPayVisa or actPayVisa1 whose prepay flag is 0 or null.
            nDB.SQL = "	AND FormPK NOT IN (";
            nDB.SQL = "		--列出未報支過的";
            nDB.SQL = "		SELECT LTRIM(acmYear) + ':' + LTRIM(acmNo) FROM actPayVisa PV  Where IsNull(PV.acvPrePayFlag, '0')='0'";
            nDB.SQL = "             Union All ";
            nDB.SQL = "         SELECT LTRIM(acmYear) + ':' + LTRIM(acmNo) + ':' + LTRIM(acpPayYear) + ':' + LTRIM(acpPayNo) FROM actPayVisa1 PV  Where IsNull(PV.acvPrePayFlag, '0')='0' ";
            nDB.SQL = "             Union All ";
            nDB.SQL = "         SELECT LTRIM(acmYear) + ':' + LTRIM(acmNo) FROM actPayVisa1 PV  Where IsNull(PV.acvPrePayFlag, '0')='0' ";
            nDB.SQL = "	)";
            // Form IDs come from sfwPayableUsers for payCode. Only when that table has no row for
            // payCode does the list fall back to forms in sfwRecMain started by users with that
            // payCode.
            nDB.SQL = "	AND FormID IN(";
            nDB.SQL = "		--列出在 sfwPayableUsers 裡有該 @payCode 的表單編號";
            nDB.SQL = "		SELECT FormID FROM sfwPayableUsers";
            nDB.SQL = "		WHERE payCode = @payCode";
            nDB.SQL = "		UNION";
            nDB.SQL = "		--聯集(若在 sfwPayableUsers 裡沒有該人員的話，則找出請示階段是否有該承辦人提出申請的表單編號)";
            nDB.SQL = "		SELECT FormID FROM sfwRecMain";
            nDB.SQL = "		WHERE WorkUserNo IN (SELECT PK_usrNo FROM sysBaseUser WHERE payCode = @payCode)";
            nDB.SQL = "		AND (SELECT COUNT(*) FROM sfwPayableUsers WHERE payCode = @payCode) = 0";
            nDB.SQL = "		GROUP BY FormID";
            nDB.SQL = "	)";
            nDB.SQL = ") TB--End FROM";
            nDB.SQL = "WHERE 1 = 1";
            // The form filter is applied only when the request value exactly matches a
            // SignFlowForm member name; the value is then upper-cased for the comparison.
            if (!string.IsNullOrEmpty(Request[SysModule.FILTER_FORM_ID_NAME]))
            {
                if (Enum.IsDefined(typeof(SignFlowForm), Request[SysModule.FILTER_FORM_ID_NAME]))
                {
                    nDB.SQL = "AND FormID = @FormID";
                    nParam.Add("@FormID", Request[SysModule.FILTER_FORM_ID_NAME].ToUpper());
                }
            }
            if (!string.IsNullOrEmpty(Request[SysModule.FILTER_FORM_NUMBER_NAME]))
            {
                // The number filter is URL-decoded and trimmed, then matched as a substring of
                // 請購編號.
                nDB.SQL = "AND 請購編號 LIKE '%' + @FormNumber + '%'";
                nParam.Add("@FormNumber", HttpUtility. UrlDecode(Request[SysModule.FILTER_FORM_NUMBER_NAME].Trim()));
            }
            // This ORDER BY closes the SELECT INTO statement, not the page query that follows.
            nDB.SQL = " Order By [請購編號] Desc";
            nDB.SQL = "SELECT (SELECT COUNT(*) FROM #TB) AS RecordCount,* FROM #TB";
            nDB.SQL = "WHERE RowID BETWEEN @BeginRowID AND @EndRowID";
            nParam.Add("@BeginRowID", BeginRowID);
            nParam.Add("@EndRowID", EndRowID);
            nParam.Add("@payCode", payCode);
            System.Data.DataTable dt = CtrlDB.ExecQuery(nDB, nParam);
            TM.Controller.CtrlWebControl.GridCtrl.SetDataSourceAndBind(ref grid, dt);

            int RecordCount = 0;
            // The total is read from column 0 of the first returned row; when the window holds no
            // rows, the pager receives 0.
            if (dt.Rows.Count > 0) int.TryParse(dt.Rows[0][0].ToString(), out RecordCount);

            pager.RecordCount = RecordCount;
        }
    }
}
