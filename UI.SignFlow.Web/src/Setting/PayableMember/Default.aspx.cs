/*
 * Lets a user tick the payable users of one form and saves that choice. A first visit without a
 * form id is redirected to the first form by SortCode. The page then lists the forms as radio
 * buttons and every payee with payKind 1 that has a matching base user as a checkbox. Payees
 * already stored in sfwPayableUsers for that form start out ticked. Saving replaces all stored
 * rows of the form with the ticked payees inside one transaction.
 */
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;
using System.Transactions;
using TM.Controller;
using SignFlow.BusinessLayer.Module;
using SELMEREN.SignFlow.DataAccessLayer.ColumnModel;
using SysTable = SELMEREN.SignFlow.DataAccessLayer.TableModel.SysTable;

namespace UI.SignFlow.Web.Setting.PayableMember
{
    public class Default : System.Web.UI.Page
    {
        protected HtmlForm form1;
        protected RadioButtonList rdosForm;
        protected CheckBoxList chksMember;
        protected Button btnSet;
        protected TM.ServerControl.MessagePanel MessagePanel1;

        /// <summary>
        /// Only a first request without a form id is redirected. If no form qualifies, the page
        /// loads with no form selected and no member list.
        /// </summary>
        protected void Page_PreInit(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                if (String.IsNullOrEmpty(Request[SysModule.FORM_ID_NAME]))
                {
                    //重新導向
                    RedirectToFirstFormID();
                }
            }
        }

        /// <summary>
        /// 網頁載入
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // The lists are filled only on the first request. On a postback the controls keep
            // their items and ticks through view state, and btnSet_Click reads them from there.
            if (IsPostBack)
                return;

            LoadOnDefault();
        }

        /// <summary>
        /// 按下【設定】按鈕
        /// </summary>
        protected void btnSet_Click(object sender, EventArgs e)
        {
            string formId = Request[SysModule.FORM_ID_NAME];
            // An empty copy of the table gets one row per ticked item. Its TableName also names
            // the table in the DELETE statement below.
            DataTable dt = SysTable.sfwPayableUsers.EmptyTable;
            foreach (ListItem li in chksMember.Items)
                if (li.Selected)
                {
                    DataRow drow = dt.NewRow();
                    CtrlDataRow.SetVal(ref drow, sfwPayableUsers.FormID, formId);
                    CtrlDataRow.SetVal(ref drow, sfwPayableUsers.UserID, li.Value);
                    dt.Rows.Add(drow);
                }

            // Removes every stored payable user of the form, ticked or not, so after the inserts
            // the table holds exactly the ticked payees. With nothing ticked, the form ends with
            // no rows.
            string DELETE_SQL = String.Concat("DELETE FROM ", dt.TableName, " WHERE FormID = @FormID");

            using (SqlConnection conn = CtrlDB.DefaultSqlConnection)
            {
                conn.Open();
                SqlTransaction trans = conn.BeginTransaction();
                try
                {
                    #region 執行更新交易
                    CtrlDB.ExecNonQuery(DELETE_SQL,new DBParam("@FormID",formId), ref trans);
                    foreach (DataRow row in dt.Rows)
                    {
                        DataRow drow = row;
                        SysTable.sfwPayableUsers.Insert(ref drow, ref trans);
                    }

                    trans.Commit();
                    MessagePanel1.Show(rdosForm.SelectedItem.Text + "的可報支人員儲存成功。", TM.ServerControl.MessagePanelIcon.Success);
                    #endregion
                }
                catch (Exception exp)
                {
                    MessagePanel1.Show(exp.Message, TM.ServerControl.MessagePanelIcon.Error);
                }
            }

            CtrlPage.Refresh();
        }

        /// <summary>
        /// Passes the chosen form id to CtrlPage.Go. Page_Load fills the lists only when the
        /// request is not a postback, so this handler updates no controls itself.
        /// </summary>
        protected void rdosForm_SelectedIndexChanged(object sender, EventArgs e)
        {
            WebParam wp = new WebParam(true);
            wp.Add(SysModule.FORM_ID_NAME, rdosForm.SelectedValue);
            CtrlPage.Go(wp);
        }

        private void RedirectToFirstFormID()
        {
            SQLScript script = new SQLScript();
            script.SQL = "SELECT TOP 1 FormID";
            script.SQL = "FROM sfwForm";
            // Both base forms are left out here, while LoadFormList leaves out only EXPENSEBASE.
            // INCOMEBASE can therefore be listed and chosen, but it is never the redirect target.
            script.SQL = "WHERE FormID NOT IN ('" + SignFlowForm.INCOMEBASE.ToString() + "','" + SignFlowForm.EXPENSEBASE.ToString() + "')";
            script.SQL = "ORDER BY SortCode";

            DataTable dt = CtrlDB.ExecQuery(script);
            // If no form qualifies, no redirect happens and the request carries on without a form
            // id.
            if (dt.Rows.Count > 0)
            {
                WebParam wp = new WebParam(true);
                wp.Add(SysModule.FORM_ID_NAME, dt.Rows[0]["FormID"].ToString());
                CtrlPage.Go(wp);
            }
        }

        /// <summary>
        /// 載入表單列表
        /// </summary>
        private void LoadFormList()
        {
            SQLScript script = new SQLScript();
            script.SQL = "SELECT FormID,FormName";
            script.SQL = "FROM sfwForm";
            script.SQL = "WHERE FormID NOT IN ('" + SignFlowForm.EXPENSEBASE.ToString() + "')";
            script.SQL = "ORDER BY SortCode";
            DataTable dt = CtrlDB.ExecQuery(script);
            foreach (DataRow drow in dt.Rows)
            {
                ListItem li = new ListItem(drow["FormName"].ToString(), drow["FormID"].ToString());
                // Marks the radio button of the form named in the request; without a form id, no
                // button is selected.
                if (drow["FormID"].ToString().Equals(Request[SysModule.FORM_ID_NAME]))
                    li.Selected = true;
                rdosForm.Items.Add(li);
            }
        }

        /// <summary>
        /// 網頁載入
        /// </summary>
        private void LoadOnDefault()
        {
            LoadFormList();
            if (!String.IsNullOrEmpty(Request[SysModule.FORM_ID_NAME]))
            {
                string formId = Request[SysModule.FORM_ID_NAME];

                SQLScript script = new SQLScript();
                script.SQL = "SELECT";                
                script.SQL = "PN.payCode";
                // Puts the department in 【】 before the payee name. ISNULL stops a missing
                // department from turning the whole text into NULL, so a payee without a
                // department shows as 【】 followed by the name.
                script.SQL = ",'【' + ISNULL(dptName,'') + '】' + payName AS payName";
                script.SQL = "FROM basPayName PN JOIN sysBaseUser U";
                script.SQL = "\tON PN.payCode = U.payCode";
                script.SQL = "LEFT JOIN codDepartName DN";
                script.SQL = "\tON PN.dptCode = DN.dptCode";
                script.SQL = "WHERE PN.payKind = '1'";
                // Grouping folds the join to one item per payCode, even when several users share
                // that code.
                script.SQL = "GROUP BY PN.payCode, payName, dptName";
                script.SQL = "ORDER BY dptName, payName";

                DataTable dt = CtrlDB.ExecQuery(script);

                script.Clear();
                script.SQL = "SELECT payCode FROM sfwPayableUsers";
                script.SQL = "WHERE FormID = @FormID";

                DataTable dtPU = CtrlDB.ExecQuery(script,new DBParam("@FormID",formId));
                bool hasSetPayableUsers = false;

                foreach (DataRow drow in dt.Rows)
                {
                    ListItem li = new ListItem(drow["payName"].ToString(), drow["payCode"].ToString());
                    // Single quotes are doubled for the DataTable.Select filter, so the code A'1
                    // becomes the literal 'A''1'.
                    if (dtPU.Select(String.Format("payCode = '{0}'", drow["payCode"].ToString().Replace("'", "''"))).Length > 0)
                    {
                        li.Selected = true;
                        if (!hasSetPayableUsers)
                            hasSetPayableUsers = true;
                    }

                    chksMember.Items.Add(li);
                }
                // When none of the listed payees is stored for the form, an information message
                // says that none has been set yet.
                if (!hasSetPayableUsers)
                {
                    MessagePanel1.Show("【" + rdosForm.SelectedItem.Text + "】流程尚未設定可報支人員。註：未設定任何人員時將以該表單的承辦人為可報支人員。", TM.ServerControl.MessagePanelIcon.Information);
                }
            }
        }
    }
}
