/*
 * Copies a flow record's result onto the matching actMain row. Each request first waits five
 * seconds. Then, on a GET, it loads the sfwRecMain row by form ID and key, throws if there is
 * none, and runs one UPDATE chosen by the finish flag.
 */
namespace UI.SignFlow.Web.Procs.SyncApply
{
    using System;
    using System.Data;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using System.Web.UI.HtmlControls;
    using System.Threading;
    using TM.Controller;
    using TM.ServerControl;
    using global::SignFlow.BusinessLayer.Module;
    using SELMEREN.SignFlow.DataAccessLayer.ColumnModel;
    using SELMEREN.SignFlow.DataAccessLayer.TableModel;
    using Sys.BusinessLayer.Info;

    /// <summary>
    /// 同步審核資訊
    /// </summary>
    public class Default : System.Web.UI.Page
    {
        protected HtmlForm form1;

        protected void Page_PreInit(object sender, EventArgs e)
        {
            #region 緩衝
            // The wait comes before the postback check, so every request is delayed, postbacks
            // included.
            System.Threading.Thread.Sleep(5000);

            #endregion 緩衝

            if (!IsPostBack)
            {
                string FormID = Request[SysModule.FORM_ID_NAME];
                string FormPK = Request[SysModule.FORM_PK_NAME];

                DataTable dt = SysTable.sfwRecMain.GetDataRow(FormID, FormPK);
                if (dt.Rows.Count == 0) throw new Exception("同步審核資訊程序發生錯誤，找不到流程主要資訊。");

                DataRow dr = dt.Rows[0];
                string FinishFlag = CtrlDataRow.GetVal(ref dr, sfwRecMain.FinishFlag);
                // A null execution date or time becomes an empty string rather than DBNull;
                // otherwise the date is formatted as year-month-day.
                string ExecDate = dr[sfwRecMain.ExecDate] != DBNull.Value ? CtrlDateTime.GetString(CtrlDataRow.GetVal(ref dr, sfwRecMain.ExecDate), DateTimeFormat.YearMonthDay) : string.Empty;
                string ExecTime = dr[sfwRecMain.ExecDTime] != DBNull.Value ? CtrlDateTime.GetString(CtrlDataRow.GetVal(ref dr, sfwRecMain.ExecDTime)) : string.Empty;
                string ExecUserName = CtrlDataRow.GetVal(ref dr, sfwRecMain.ExecUserName);

                SQLScript sql = new SQLScript();
                DBParam param = new DBParam();
                // Only "1" counts as finished: the pass and ready flags get "1", and the date,
                // time and user are copied from the record.
                if (FinishFlag == "1")
                {
                    sql.SQL =   "UPDATE actMain SET acmPassFlag = @FinishFlag, acmPassDate = @ExecDate";
                    sql.SQL =   "	,acmPassDTime = @ExecDTime, acmPassUser = @ExecUserName";
                    sql.SQL =   "	,acmReadyFlag = @FinishFlag";
                    // The key must equal year and number, each left-trimmed and joined by ':',
                    // e.g. acmYear 2023 and acmNo 15 match "2023:15"; the form ID plays no part in
                    // the match.
                    sql.SQL =   "	WHERE LTRIM(acmYear) + ':' + LTRIM(acmNo) = @FormPK";
                    param.Add("@FormPK", FormPK);
                    param.Add("@FinishFlag", FinishFlag);
                    param.Add("@ExecDate", ExecDate);
                    param.Add("@ExecDTime", ExecTime);
                    param.Add("@ExecUserName", ExecUserName);
                }
                else
                {
                    // Any other flag clears the pass flag, pass date and ready flag, but leaves
                    // pass time and pass user as they were.
                    sql.SQL =   "UPDATE actMain SET acmPassFlag = NULL, acmPassDate = NULL";
                    sql.SQL =   "	,acmReadyFlag = NULL";
                    sql.SQL =   "	WHERE LTRIM(acmYear) + ':' + LTRIM(acmNo) = @FormPK";
                    param.Add("@FormPK", FormPK);
                }
                CtrlDB.ExecNonQuery(sql, param);
            }

        }

    }
}
