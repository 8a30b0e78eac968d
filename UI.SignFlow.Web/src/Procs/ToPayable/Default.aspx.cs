/*
 * Hands a finished form to accounting payment by copying its sfwRecMain record into sfwPayable.
 * The case ID comes from the query string unless sfwConfirmableBak lists this form as a
 * NewFormID/NewFormPK, in which case that row's CaseID is used. It skips the insert if sfwPayable
 * already holds the resolved case, form and PK, or if FinishFlag is not "1". The insert statement
 * and its parameters go to SysOperation.ConfirmToPayment rather than being run here.
 */
using System;
using System.Data;
using System.Web;
using SELMEREN.SignFlow.DataAccessLayer.ColumnModel;
using SELMEREN.SignFlow.DataAccessLayer.TableModel;
using SignFlow.BusinessLayer.Module;
using Sys.BusinessLayer.Info;
using TM.Controller;

namespace UI.SignFlow.Web.Procs.ToPayable
{
    /// <summary>
    /// 轉交會計付款服務
    /// </summary>
    public partial class _Default : System.Web.UI.Page
    {
        protected void Page_PreInit(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // The query value must parse as an int even when the lookup below replaces it.
                int caseID = int.Parse(Request[SysModule.CASE_ID_NAME]);
                string formID = Request[SysModule.FORM_ID_NAME];
                string formPK = Request[SysModule.FORM_PK_NAME];
                SQLScript script = new SQLScript();
                script.SQL = "SELECT CaseID FROM sfwConfirmableBak WHERE NewFormID = @FormID AND NewFormPK = @FormPK";
                DBParam param = new DBParam();
                param.Add("@FormID", formID);
                param.Add("@FormPK", formPK);
                DataTable data = CtrlDB.ExecQuery(script, param);
                // Example: the query gives case 5 and sfwConfirmableBak has a matching row with
                // CaseID 12. Case 12 is then used for both the duplicate check and the insert.
                // Only the first matching row is read.
                if (data.Rows.Count != 0)
                {
                    DataRow row = data.Rows[0];
                    caseID = int.Parse(CtrlDataRow.GetVal(ref row, sfwConfirmableBak.CaseID));
                }
                DataTable tbData = SysTable.sfwPayable.GetDataRow(caseID, formID, formPK);
                if (tbData.Rows.Count > 0)
                {
                    return;
                }
                DataTable recMain = SysTable.sfwRecMain.GetDataRow(formID, formPK);
                // A sfwRecMain row must exist for the form. If the table is empty, Rows[0] throws.
                DataRow row1 = recMain.Rows[0];
                if (!CtrlDataRow.GetVal(ref row1, sfwRecMain.FinishFlag).Equals("1"))
                    return;//不是已經完成的表單

                // The lookup query's text is cleared before the script object is reused for the
                // insert.
                script.Clear();
                script.SQL = "INSERT INTO sfwPayable";
                script.SQL = "SELECT @CaseID, FormID";
                script.SQL = ",FormPK";
                script.SQL = ",WorkUserNo";
                script.SQL = ",WorkUserName";
                script.SQL = ",FormNumber";
                script.SQL = ",Descript";
                script.SQL = ",Memo";
                // Unlike the confirmable hand-over, the creator columns are copied from the source
                // row rather than taken from the session.
                script.SQL = ",CreateDTime";
                script.SQL = ",CreateUserNo";
                script.SQL = ",CreateUserName";
                script.SQL = "FROM sfwRecMain";
                script.SQL = "WHERE FormID = @FormID";
                script.SQL = "AND FormPK = @FormPK";

                // The lookup's parameters are cleared so only the three insert parameters remain.
                param.Clear();
                param.Add("@CaseID", caseID);
                param.Add("@FormID", formID);
                param.Add("@FormPK", formPK);
                SysOperation.ConfirmToPayment(script, param);
            }
        }
    }
}
