/*
 * Lets an administrator pick a sign-flow form and see that form's levels and the candidate
 * members. The selected form id travels in the request query: Page_PreInit redirects a first visit
 * that has no form id to the first form in sort order. Page_Load then fills the form radio list,
 * the level grid and the member repeater from that id. Choosing another form triggers a navigation
 * that carries the new id, so the whole page is rebuilt on the next request rather than rebound in
 * place.
 */
using System;
using System.Configuration;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using TM.Controller;
using SELMEREN.SignFlow.DataAccessLayer.ColumnModel;
using SELMEREN.SignFlow.DataAccessLayer.TableModel;
using SignFlow.BusinessLayer.Module;


namespace UI.SignFlow.Web.Setting.LevelMember
{
    public partial class _Default : System.Web.UI.Page
    {
        /// <summary>
        /// Builds a new ComparisonTable on every read, holding one entry that pairs LevelID with
        /// VID as an Int64.
        /// </summary>
        protected ComparisonTable CurrentCT
        {
            get
            {
                ComparisonTable ct = new ComparisonTable();
                ct.Add("LevelID", "VID", DataType.Int64);
                return ct;
            }
        }

        /// <summary>
        /// Runs only on a first GET. When the form id is missing or empty, it redirects before
        /// anything loads. If the sfwForm query finds no eligible form, it does not navigate, and
        /// the page loads with no form selected and an empty level grid.
        /// </summary>
        protected void Page_PreInit(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                if (String.IsNullOrEmpty(Request[SysModule.FORM_ID_NAME]))
                    RedirectToFirstFormID();
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                this.LoadOnDefault();
            }
        }

        /// <summary>
        /// Navigates with the chosen FormID in the query rather than rebinding in this postback.
        /// The new request then passes through PreInit and Page_Load with that id present.
        /// </summary>
        protected void rdosForm_SelectedIndexChanged(object sender, EventArgs e)
        {
            WebParam another = new WebParam(true);
            another.Add(SysModule.FORM_ID_NAME, rdosForm.SelectedValue);
            CtrlPage.Go(another);
        }

        protected void grid_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            if (e.CommandName == "Set")
            { 
            }

        }

        private void RedirectToFirstFormID()
        {
            SQLScript prog = new SQLScript();
            prog.SQL = "SELECT TOP 1 FormID";
            prog.SQL = "FROM sfwForm";
            // The two payment forms are excluded from the default choice only. LoadFormList still
            // lists them, so they can be picked by hand. The enum values are written into the
            // literal as their ToString() text.
            prog.SQL =
                "WHERE FormID NOT IN ('" +
                SignFlowForm.PaymentList.ToString() + "','" +
                SignFlowForm.PaymentRecord.ToString() + "')";
            prog.SQL = "ORDER BY SortCode";
            DataTable firstResult = CtrlDB.ExecQuery(prog);
            if (firstResult.Rows.Count > 0)
            {
                WebParam wp = new WebParam(true);
                wp.Add(SysModule.FORM_ID_NAME, firstResult.Rows[0]["FormID"].ToString());
                CtrlPage.Go(wp);
            }
        }

        private void LoadFormList()
        {
            SQLScript prog = new SQLScript();
            prog.SQL = "SELECT FormID,FormName FROM sfwForm ORDER BY SortCode";
            DataTable tbl = CtrlDB.ExecQuery(prog);
            foreach (DataRow row in tbl.Rows)
            {
                ListItem li = new ListItem(row["FormName"].ToString(), row["FormID"].ToString());
                // Marks the item whose FormID equals the request's form id exactly
                // (case-sensitive). With no form id in the request, no item is selected.
                if (row["FormID"].ToString().Equals(Request[SysModule.FORM_ID_NAME]))
                    li.Selected = true;
                rdosForm.Items.Add(li);
            }
        }

        private void LoadLevelList(string FormID)
        {

            SQLScript prog = new SQLScript();
            prog.SQL = "SELECT";
            prog.SQL = "FormID, LevelID, LevelName";
            prog.SQL = ",(CASE WHEN (SELECT ActID ";
            prog.SQL = "		FROM sfwLevelButtonSet";
            prog.SQL = "		WHERE FormID = L.FormID";
            prog.SQL = "		AND LevelID = L.LevelID";
            // Each Enable* column is bit 1 when a sfwLevelButtonSet row for the same form and
            // level has that ActID, compared in upper case, and 0 otherwise. For example, a row
            // with ActID 'approve' on level 2 gives level 2 EnableApprove = 1.
            prog.SQL = "		AND UPPER(ActID) = 'APPROVE') IS NOT NULL THEN CONVERT(BIT,1)";
            prog.SQL = "	ELSE CONVERT(BIT,0)";
            prog.SQL = "END) AS EnableApprove";
            prog.SQL = ",(CASE WHEN (SELECT ActID ";
            prog.SQL = "		FROM sfwLevelButtonSet";
            prog.SQL = "		WHERE FormID = L.FormID";
            prog.SQL = "		AND LevelID = L.LevelID";
            prog.SQL = "		AND UPPER(ActID) = 'DECIDE') IS NOT NULL THEN CONVERT(BIT,1)";
            prog.SQL = "	ELSE CONVERT(BIT,0)";
            prog.SQL = "END) AS EnableDecide";
            prog.SQL = ",(CASE WHEN (SELECT ActID ";
            prog.SQL = "		FROM sfwLevelButtonSet ";
            prog.SQL = "		WHERE FormID = L.FormID";
            prog.SQL = "		AND LevelID = L.LevelID";
            prog.SQL = "		AND UPPER(ActID) = 'REPLACE_DECIDE') IS NOT NULL THEN CONVERT(BIT,1)";
            prog.SQL = "	ELSE CONVERT(BIT,0)";
            prog.SQL = "END) AS EnableReplaceDecide";
            prog.SQL = "FROM sfwLevel L";
            prog.SQL = "WHERE FormID = @FormID";
            prog.SQL = "ORDER BY LevelID";

            DataTable firstResult = CtrlDB.ExecQuery(prog, new DBParam("@FormID", FormID));
            CtrlWebControl.GridCtrl.SetDataSourceAndBind(ref grid, firstResult);
        }

        private void LoadMemberList(string FormID)
        {
            SQLScript prog = new SQLScript();
            prog.SQL = "SELECT";
            prog.SQL = "PN.payCode";
            // Shows each name with its department in brackets. The LEFT JOIN keeps people with no
            // department, and ISNULL turns their prefix into empty brackets. Only payKind '1'
            // people who also have a sysBaseUser row appear, and the GROUP BY folds several user
            // rows into one line per person.
            prog.SQL = ",'【' + ISNULL(dptName,'') + '】' + payName AS payName";
            prog.SQL = ",DN.dptCode";
            prog.SQL = "FROM basPayName PN JOIN sysBaseUser U";
            prog.SQL = "	ON PN.payCode = U.payCode";
            prog.SQL = "LEFT JOIN codDepartName DN";
            prog.SQL = "	ON PN.dptCode = DN.dptCode";
            prog.SQL = "WHERE PN.payKind = '1'";
            prog.SQL = "GROUP BY PN.payCode, payName, dptName,DN.dptCode";
            prog.SQL = "ORDER BY dptName, payName";

            DataTable tbl = CtrlDB.ExecQuery(prog);
            CtrlWebControl.RepeaterCtrl.SetDataSourceAndBind(ref memberlist, tbl);
        }

        private void LoadOnDefault()
        {
            this.LoadFormList();
            // The level grid is bound only when a form id is present, because its query filters on
            // @FormID. The form list and member list load either way.
            if (!String.IsNullOrEmpty(Request[SysModule.FORM_ID_NAME]))
            {
                this.LoadLevelList(Request[SysModule.FORM_ID_NAME]);
            }
            this.LoadMemberList(Request[SysModule.FORM_ID_NAME]);
        }

    }
}
