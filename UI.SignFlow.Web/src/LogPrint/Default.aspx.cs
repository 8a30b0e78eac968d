/*
 * Lists sign-history records for printing and keeps the list filter in the query string. On first
 * load it marks the menu item, fills the form dropdown from sfwForm, asks loglist to load its
 * rows, and then restores the filter controls from the request. The filter button writes the
 * chosen values under the SysModule filter keys and hands them to CtrlPage.Go. AfterLoadOnDefault
 * reads those same keys back. The clear button passes no filter keys, so the controls come back
 * empty.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SignFlow.BusinessLayer.Module;
using TM.Controller;
using System.Data;
using UI.SignFlow.Web.ascx;
using Sys.BusinessLayer.Info;
using ToolsFun;

namespace UI.SignFlow.Web.LogPrint
{
    public partial class _Default : BasePage
    {
        protected void Page_PreInit(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                menubar.SetCurrentItem(Category.SignHistoryPrint);
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                LoadOnDefault();
            }
        }

        #region Protected Event Methods

        protected void btnFilter_Click(object sender, EventArgs e)
        {
            WebParam data = new WebParam(true);
            // An empty SelectedValue means the "全部" entry, so no form filter is added.
            if (cboForm.SelectedValue.Length > 0)
                data.Add(SysModule.FILTER_FORM_ID_NAME, cboForm.SelectedValue);
            // Whitespace-only text adds no filter, but non-blank text is sent untrimmed and
            // URL-encoded. AfterLoadOnDefault decodes it again.
            if (txtFN.Text.Trim().Length > 0)
                data.Add(SysModule.FILTER_FORM_NUMBER_NAME, HttpUtility.UrlEncode(txtFN.Text));
            if (chkMine.Checked)
                data.Add(SysModule.FILTER_I_AM_APPLICANT_NAME, "1");
            CtrlPage.Go(data);
        }
        protected void btnClrFilter_Click(object sender, EventArgs e)
        {
            WebParam data = new WebParam(true);
            CtrlPage.Go(data);
        }

        #endregion

        #region Private Methods

        private void LoadFormList()
        {
            SQLScript script = new SQLScript();
            script.SQL = "SELECT FormID, FormName FROM sfwForm ORDER BY SortCode";
            DataTable data = CtrlDB.ExecQuery(script);
            // The "全部" item with an empty value is added before the imported rows, so it is always
            // the first entry and stands for no form filter.
            cboForm.Items.Add(new ListItem("全部", string.Empty));
            CtrlWebControl.ListItemCtrl.ImportItems(ref cboForm, data, 1, 0);
        }

        private void LoadOnDefault()
        {
            LoadFormList();
            loglist.LoadList();
            // This must run after LoadFormList, because selecting the requested form needs the
            // dropdown to be filled already.
            AfterLoadOnDefault();
        }
        protected void AfterLoadOnDefault()
        {
            if (!string.IsNullOrEmpty(Request[SysModule.FILTER_FORM_ID_NAME]))
            {
                Control ctrl = cboForm;
                CtrlWebControl.ListItemCtrl.SetSelectedValue(ref ctrl, Request[SysModule.FILTER_FORM_ID_NAME]);
            }
            if (!string.IsNullOrEmpty(Request[SysModule.FILTER_FORM_NUMBER_NAME]))
            {
                txtFN.Text = HttpUtility.UrlDecode(Request[SysModule.FILTER_FORM_NUMBER_NAME]);
            }
            // Only the exact value "1", which btnFilter writes, ticks the box. Any other value
            // leaves it unticked.
            if (Request[SysModule.FILTER_I_AM_APPLICANT_NAME] == "1")
                chkMine.Checked = true;
        }

        #endregion
    }
}
