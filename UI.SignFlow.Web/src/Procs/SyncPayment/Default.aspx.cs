/*
 * Writes the current state of a sign-off flow's main record onto the matching payment rows in both
 * actPay and actPay1. After checking that the main record exists, it runs one batch of two UPDATE
 * ... FROM statements that join sfwRecMain by form ID and form key. The values are therefore read
 * inside the database rather than in this code.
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

namespace UI.SignFlow.Web.Procs.SyncPayment
{
    /// <summary>
    /// 同審核，據表單代號＆表單 PK，同步審核過程資訊到表單中。
    /// </summary>
    public partial class Default : System.Web.UI.Page
    {
        #region Page Event
        /// <summary>
        /// Syncs only on the first request, never on a postback.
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
                // The table read here only guards against a missing record; the batch below reads
                // the same record itself.
                if (tableSfwMain.Rows.Count == 0)
                    throw new Exception("同步審核資訊程序發生錯誤，找不到流程主要資訊。");

                #region Query to UpdateCommand

                SQLScript cmd = new SQLScript();
                DBParam param = new DBParam();
                cmd.SQL = "		UPDATE actPay";
                cmd.SQL = "		SET acpPassFlag = RM.FinishFlag";
                // The pass date is copied only when the finish flag is "1"; a NULL flag counts as
                // "0" and clears the date.
                cmd.SQL = "		,acpPassDate = (CASE ISNULL(FinishFlag,'0') WHEN '1' THEN ExecDate ELSE NULL END)";
                cmd.SQL = "		,acpPassDTime = (";
                cmd.SQL = "			CASE";
                // A finished flow stores its execution time; an unfinished one keeps the existing
                // pass time when the flow has an execution time.
                cmd.SQL = "				WHEN (ISNULL(FinishFlag,'0') = '1' AND ExecDTime IS NOT NULL) THEN ExecDTime ";
                // When the flow is finished with no execution time, or unfinished with none (the
                // ELSE branch), the pass time ends up NULL.
                cmd.SQL = "				WHEN (ISNULL(FinishFlag,'0') = '1' AND ExecDTime IS NULL) THEN ExecDTime";
                cmd.SQL = "				WHEN (ISNULL(FinishFlag,'0') = '0' AND ExecDTime IS NOT NULL) THEN acpPassDTime";
                cmd.SQL = "				ELSE ExecDTime ";
                cmd.SQL = "			END)";
                // The user is overwritten whatever the finish flag is.
                cmd.SQL = "		,acpPassUser = ExecUserName";
                cmd.SQL = "		FROM sfwRecMain RM";
                cmd.SQL = "		WHERE FormID = @FormID AND FormPK = @FormPK";
                // The literal ':0:' sits between the pay year and acpPayNoPrv, so acmYear "10",
                // acmNo "5", acpPayYear "10", acpPayNoPrv "7" must match a form key of
                // "10:5:10:0:7".
                cmd.SQL = "		AND (LTRIM(acmYear) + ':' + LTRIM(acmNo) + ':' + LTRIM(acpPayYear) + ':0:' + LTRIM(acpPayNoPrv) ) = @FormPK";
                cmd.SQL = "		;";
                // actPay1 receives the same update as actPay, so a change to one statement's rules
                // needs the same change in the other.
                cmd.SQL = "		UPDATE actPay1";
                cmd.SQL = "		SET acpPassFlag = RM.FinishFlag";
                cmd.SQL = "		,acpPassDate = (CASE ISNULL(FinishFlag,'0') WHEN '1' THEN ExecDate ELSE NULL END)";
                cmd.SQL = "		,acpPassDTime = (";
                cmd.SQL = "			CASE";
                cmd.SQL = "				WHEN (ISNULL(FinishFlag,'0') = '1' AND ExecDTime IS NOT NULL) THEN ExecDTime ";
                cmd.SQL = "				WHEN (ISNULL(FinishFlag,'0') = '1' AND ExecDTime IS NULL) THEN ExecDTime";
                cmd.SQL = "				WHEN (ISNULL(FinishFlag,'0') = '0' AND ExecDTime IS NOT NULL) THEN acpPassDTime";
                cmd.SQL = "				ELSE ExecDTime ";
                cmd.SQL = "			END)";
                cmd.SQL = "		,acpPassUser = ExecUserName";
                cmd.SQL = "		FROM sfwRecMain RM";
                cmd.SQL = "		WHERE FormID = @FormID AND FormPK = @FormPK";
                cmd.SQL = "		AND (LTRIM(acmYear) + ':' + LTRIM(acmNo) + ':' + LTRIM(acpPayYear) + ':0:' + LTRIM(acpPayNoPrv) ) = @FormPK";
                #endregion
                // The same two parameters feed both statements of the batch.
                param.Add("@FormID", sfwFormID);
                param.Add("@FormPK", sfwFormPK);
                CtrlDB.ExecNonQuery(cmd, param);
                #endregion
            }
        }
        #endregion
    }
}
