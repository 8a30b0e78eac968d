/*
 * Copies the approval outcome of a sign-off flow onto matching prepayment rows in actPay. On the
 * first request it reads the flow's main record by form ID and form key. It then either writes the
 * finish flag, execution date, time and user onto those rows, or clears the pass fields when the
 * outcome is not approval.
 */
#region 引用函式庫
using System;
using System.Data;
using TM.Controller;
using System.Transactions;
using System.Web.UI;
using TM.ServerControl;
using SignFlow.BusinessLayer.Module;
using NCDR.SignFlow.DataAccessLayer.ColumnModel;
using NCDR.SignFlow.DataAccessLayer.TableModel;
#endregion

namespace UI.SignFlow.Web.Procs.SyncExpense
{
    /// <summary>
    /// 同審核，據表單代號＆表單 PK，同步審核過程資訊到表單中。
    /// </summary>
    public partial class Default : System.Web.UI.Page
    {
        #region Page Event
        /// <summary>
        /// Syncs only on the first request, never on a postback; both keys come from the request
        /// and are null when absent.
        /// </summary>
        protected void Page_PreInit(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                #region 檢查參數
                string sfwFormID = Request[SysModule.FORM_ID_NAME];
                string sfwFormPK = Request[SysModule.FORM_PK_NAME];
                #endregion

                #region 取得流程主要記錄資訊
                DataTable tableSfwMain = SysTable.sfwRecMain.GetDataRow(sfwFormID, sfwFormPK);
                // Without a main record there is nothing to sync, so the page throws; if several
                // rows come back, only the first is read.
                if (tableSfwMain.Rows.Count == 0)
                    throw new Exception("同步審核資訊程序發生錯誤，找不到流程主要資訊。");
                DataRow rowSfwMain = tableSfwMain.Rows[0];
                string FinishFlag = CtrlDataRow.GetVal(ref rowSfwMain, sfwRecMain.finishFlag);
                // A null execution date or time becomes an empty string, so the update receives an
                // empty parameter rather than a database null.
                string ExecDate = rowSfwMain[sfwRecMain.execDate] != DBNull.Value ? CtrlDateTime.GetString(CtrlDataRow.GetVal(ref rowSfwMain, sfwRecMain.execDate), DateTimeFormat.ISODatePlain) : string.Empty;
                string ExecDTime = rowSfwMain[sfwRecMain.execDTime] != DBNull.Value ? CtrlDateTime.GetString(CtrlDataRow.GetVal(ref rowSfwMain, sfwRecMain.execDTime)) : string.Empty;
                string ExecUserName = CtrlDataRow.GetVal(ref rowSfwMain, sfwRecMain.execUserName);
                #endregion

                #region 初始化該表單的簽核資訊
                SQLScript cmd = new SQLScript();
                DBParam param = new DBParam();
                // Only "1" counts as approval; any other value, empty included, takes the clearing
                // branch.
                if (FinishFlag == "1") // 同意
                {
                    cmd.SQL = "UPDATE actPay";
                    cmd.SQL = "SET acpPassFlag = @FinishFlag, acpPassDate = @ExecDate";
                    cmd.SQL = "	,acpPassDTime = @ExecDTime, acpPassUser = @ExecUserName";
                    cmd.SQL = "	,acpReadyFlag = @FinishFlag";
                    // The form key is matched against the four payment key columns joined by
                    // colons after LTRIM; for example acmYear "10", acmNo "5", acpPayYear "10",
                    // acpPayNo "3" must arrive as "10:5:10:3".
                    cmd.SQL = "WHERE (LTRIM(acmYear) ";
                    cmd.SQL = "	+ ':' + LTRIM(acmNo) ";
                    cmd.SQL = "	+ ':' + LTRIM(acpPayYear)";
                    cmd.SQL = "	+ ':' + LTRIM(acpPayNo)";
                    cmd.SQL = ") = @FormPK";
                    // ISNULL makes rows without a prepayment flag count as "0", so they are left
                    // alone.
                    cmd.SQL = "AND ISNULL(acpAutoPrePayFlag,'0') = '1'--看預支";

                    param.Add("@FormPK", sfwFormPK);
                    param.Add("@FinishFlag", FinishFlag);
                    param.Add("@ExecDate", ExecDate);
                    param.Add("@ExecDTime", ExecDTime);
                    param.Add("@ExecUserName", ExecUserName);
                }
                else
                {
                    // Any non-approval resets the pass flag, pass date and ready flag to NULL.
                    cmd.SQL = "UPDATE actPay SET acpPassFlag = NULL, acpPassDate = NULL";
                    cmd.SQL = "	,acpReadyFlag = NULL";
                    cmd.SQL = "WHERE (LTRIM(acmYear) ";
                    cmd.SQL = "	+ ':' + LTRIM(acmNo) ";
                    cmd.SQL = "	+ ':' + LTRIM(acpPayYear)";
                    cmd.SQL = "	+ ':' + LTRIM(acpPayNo)";
                    cmd.SQL = ") = @FormPK";
                    cmd.SQL = "AND ISNULL(acpAutoPrePayFlag,'0') = '1'--看預支";

                    param.Add("@FormPK", sfwFormPK);
                }
                CtrlDB.ExecNonQuery(cmd, param);
                #endregion
            }
        } 
        #endregion
    }
}
