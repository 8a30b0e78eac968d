/*
 * Shows the sign-flow trace list with a filter bar. Filters travel in the query string: the filter
 * button turns the control values into query parameters and navigates. On the next first load,
 * AfterLoadOnDefault reads those parameters back into the controls. The trace list control reads
 * the same parameters itself to filter its rows.
 */
using System;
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
using Sys.BusinessLayer.Info;
using UI.SignFlow.Web.ascx;

namespace UI.SignFlow.Web.Trace
{
    public partial class _Default : BasePage
    {
        protected void Page_PreInit(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                menubar.SetCurrentItem(Category.Trace);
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
        /// Adds a parameter only for a filter that is filled in, so a blank filter leaves its key
        /// out of the URL. Text values are trimmed and URL-encoded here, and AfterLoadOnDefault
        /// decodes them.
        /// </summary>
        protected void btnFilter_Click(object sender, EventArgs e)
        {
            WebParam another = new WebParam(true);
            if (cboForm.SelectedValue.Length > 0)
                another.Add(SysModule.FILTER_FORM_ID_NAME, cboForm.SelectedValue);
            if (txtFN.Text.Trim().Length > 0)
                another.Add(SysModule.FILTER_FORM_NUMBER_NAME, HttpUtility.UrlEncode(txtFN.Text.Trim()));
            if (txtWorkUser.Text.Trim().Length > 0)
                another.Add(SysModule.FILTER_WORK_USER_NAME_NAME, HttpUtility.UrlEncode(txtWorkUser.Text.Trim()));
            if (txtDescript.Text.Trim().Length>0)
                another.Add(SysModule.FILTER_DESCRIPT_NAME, HttpUtility.UrlEncode(txtDescript.Text.Trim()));
            if (rdosFinish.SelectedValue.Length > 0)
                another.Add(SysModule.FILTER_FINISH_FLAG_NAME, rdosFinish.SelectedValue);

            if (chkMine.Checked)
                another.Add(SysModule.FILTER_I_AM_APPLICANT_NAME, "1");
            CtrlPage.Go(another);
        }

        /// <summary>
        /// Navigates with no filter parameters added, which clears every filter on the next load.
        /// </summary>
        protected void btnClrFilter_Click(object sender, EventArgs e)
        {
            WebParam another = new WebParam(true);
            CtrlPage.Go(another);
        }

        private void LoadFormList()
        {
            SQLScript prog = new SQLScript();
            prog.SQL = "SELECT FormID, FormName FROM sfwForm ORDER BY SortCode";
            DataTable tbl = CtrlDB.ExecQuery(prog);
            cboForm.Items.Add(new ListItem("全部", String.Empty));
            CtrlWebControl.ListItemCtrl.ImportItems(ref cboForm, tbl,1,0);
        }

        /// <summary>
        /// The form list must be filled before AfterLoadOnDefault, because selecting the filtered
        /// form needs its item to exist already.
        /// </summary>
        private void LoadOnDefault()
        {
            this.LoadFormList();
            tracelist.LoadList();
            this.AfterLoadOnDefault();
        }

        protected void AfterLoadOnDefault()
        {
            if (!String.IsNullOrEmpty(Request[SysModule.FILTER_FORM_ID_NAME]))
            {
                System.Web.UI.Control ctrl = cboForm;
                CtrlWebControl.ListItemCtrl.SetSelectedValue(ref ctrl, Request[SysModule.FILTER_FORM_ID_NAME]);
            }
            if (!String.IsNullOrEmpty(Request[SysModule.FILTER_FORM_NUMBER_NAME]))
                this.txtFN.Text = HttpUtility.UrlDecode(Request[SysModule.FILTER_FORM_NUMBER_NAME]);
            if (!String.IsNullOrEmpty(Request[SysModule.FILTER_WORK_USER_NAME_NAME]))
                this.txtWorkUser.Text = HttpUtility.UrlDecode(Request[SysModule.FILTER_WORK_USER_NAME_NAME]);
            if (!String.IsNullOrEmpty(Request[SysModule.FILTER_DESCRIPT_NAME]))
                this.txtDescript.Text = HttpUtility.UrlDecode(Request[SysModule.FILTER_DESCRIPT_NAME]);
            // Maps the finish flag to the radio position: "1" selects item 2, "0" selects item 1,
            // and no flag selects item 0. Any other value leaves the default selection as it is.
            if (!String.IsNullOrEmpty(Request[SysModule.FILTER_FINISH_FLAG_NAME]))
            {
                if (Request[SysModule.FILTER_FINISH_FLAG_NAME] == "1")
                    this.rdosFinish.SelectedIndex = 2;
                else if (Request[SysModule.FILTER_FINISH_FLAG_NAME] == "0")
                    this.rdosFinish.SelectedIndex = 1;
            }
            else
            {
                this.rdosFinish.SelectedIndex = 0;
            }
            if (Request[SysModule.FILTER_I_AM_APPLICANT_NAME] == "1") this.chkMine.Checked = true;
        }
    }
}
