/*
 * Hands a finished form to closing by copying its sfwRecMain record into sfwConfirmable under the
 * requested case ID. It runs once per case, form and PK. It reads the case ID, form ID and PK from
 * the query string. It stops if a sfwConfirmable row already exists for that triple, or if the
 * form's FinishFlag is not "1". Otherwise it inserts the row with the current time and the session
 * user as creator.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using SELMEREN.SignFlow.DataAccessLayer.ColumnModel;
using SELMEREN.SignFlow.DataAccessLayer.TableModel;
using SignFlow.BusinessLayer.Module;
using Sys.BusinessLayer.Info;
using TM.Controller;

namespace UI.SignFlow.Web.Procs.ToConfirmable
{
    /// <summary>
    /// 審核完成,轉交結案
    /// </summary>
    public partial class _Default : System.Web.UI.Page
    {
        protected void Page_PreInit(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // int.Parse throws if the case ID is missing or not a whole number, so the page
                // fails instead of inserting.
                int caseID = int.Parse(Request[SysModule.CASE_ID_NAME]);
                string formID = Request[SysModule.FORM_ID_NAME];
                string formPK = Request[SysModule.FORM_PK_NAME];
                DataTable data = SysTable.sfwConfirmable.GetDataRow(caseID, formID, formPK);
                // This duplicate check keeps repeat visits from inserting the same case, form and
                // PK twice.
                if (data.Rows.Count > 0)
                    return;//已轉交過或是已移作付款

                DataTable recMain = SysTable.sfwRecMain.GetDataRow(formID, formPK);
                // A sfwRecMain row must exist for the form. If the table is empty, Rows[0] throws.
                DataRow row = recMain.Rows[0];
                // Only the exact string "1" counts as finished. Any other value ends the request
                // without inserting.
                if (!CtrlDataRow.GetVal(ref row, sfwRecMain.FinishFlag).Equals("1"))
                    return;//不是已完成表單

                SQLScript script = new SQLScript();
                script.SQL = "INSERT INTO sfwConfirmable";
                script.SQL = "SELECT @CaseID, FormID";
                script.SQL = ",FormPK";
                script.SQL = ",WorkUserNo";
                script.SQL = ",WorkUserName";
                script.SQL = ",FormNumber";
                script.SQL = ",Descript";
                script.SQL = ",Memo";
                // The three creator columns come from parameters rather than from the sfwRecMain
                // row, so they record when and by whom the form was handed over.
                script.SQL = ",@CreateDTime";
                script.SQL = ",@CreateUserNo";
                script.SQL = ",@CreateUserName";
                script.SQL = "FROM sfwRecMain";
                script.SQL = "WHERE FormID = @FormID";
                script.SQL = "AND FormPK = @FormPK";

                DBParam param = new DBParam();
                param.Add("@CaseID", caseID);
                param.Add("@FormID", formID);
                param.Add("@FormPK", formPK);
                param.Add("@CreateDTime", DateTime.Now);
                param.Add("@CreateUserNo", SysSessions.login_UserSysNo);
                param.Add("@CreateUserName", SysSessions.login_UserName);
                CtrlDB.ExecNonQuery(script, param);
            }
        }
    }
}
