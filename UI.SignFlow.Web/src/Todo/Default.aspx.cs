/*
 * Shows the session user's to-do list with a filter bar. On the first request the menu bar marks
 * the to-do item, the form drop-down is filled, the list loads for the session's user number, and
 * the filter controls are refilled from the request. Filtering and clearing both navigate to the
 * page again with a new parameter set, so filters travel in the request and not in postback state.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using TM.Controller;
using static TM.Controller.CtrlWebControl;
using Sys.BusinessLayer.Info;
using SignFlow.BusinessLayer.Module;

namespace UI.SignFlow.Web.Todo
{
    public class _Default : BasePage
    {
        protected HtmlForm form1;
        protected UI.SignFlow.Web.ascx.UCMenuBar menubar;
        protected DropDownList cboForm;
        protected TextBox txtFN;
        protected TextBox txtWorkUser;
        protected TextBox txtDescript;
        protected Button btnFilter;
        protected Button btnClrFilter;
        protected UI.SignFlow.Web.Todo.ascx.UCTodoList todolist;

        protected void Page_PreInit(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                menubar.SetCurrentItem(Category.Todo);
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                LoadOnDefault();
            }
        }

        protected void btnFilter_Click(object sender, EventArgs e)
        {
            WebParam w = new WebParam(true);
            // A form filter is added only for a real form, because the 全部 item has an empty value.
            if (cboForm.SelectedValue.Length > 0)        w.Add(SysModule.FILTER_FORM_ID_NAME, cboForm.SelectedValue);
            // Text is trimmed first, so a field of only spaces adds no filter. Values are
            // URL-encoded here and decoded again in AfterLoadOnDefault.
            if (txtFN.Text.Trim().Length > 0)            w.Add(SysModule.FILTER_FORM_NUMBER_NAME, HttpUtility.UrlEncode(txtFN.Text.Trim()));
            if (txtWorkUser.Text.Trim().Length > 0)      w.Add(SysModule.FILTER_WORK_USER_NAME_NAME, HttpUtility.UrlEncode(txtWorkUser.Text.Trim()));
            if (txtDescript.Text.Trim().Length > 0)      w.Add(SysModule.FILTER_DESCRIPT_NAME, HttpUtility.UrlEncode(txtDescript.Text.Trim()));
            CtrlPage.Go(w);
        }

        protected void btnClrFilter_Click(object sender, EventArgs e)
        {
            WebParam w = new WebParam(true);
            // Nothing is added to the new parameter set, so the reload carries no filter values.
            CtrlPage.Go(w);
        }

        private void LoadFormList()
        {
            SQLScript s = new SQLScript();
            s.SQL = "SELECT FormID, FormName FROM sfwForm ORDER BY SortCode";
            DataTable dt = CtrlDB.ExecQuery(s);
            cboForm.Items.Add(new ListItem("全部", string.Empty));
            ListItemCtrl.ImportItems(ref cboForm, dt, 1, 0);
        }

        private void LoadOnDefault()
        {
            LoadFormList();
            // The list loads before the filter controls are refilled, so those controls only echo
            // the request. The list receives just the user number.
            todolist.LoadList(SysSessions.default_UserNo);

            AfterLoadOnDefault();
        }

        protected void AfterLoadOnDefault()
        {
            if (!string.IsNullOrEmpty(Request[SysModule.FILTER_FORM_ID_NAME]))
            {
                // The drop-down goes through a local of type Control because a ref argument must
                // match the parameter type exactly.
                Control x = cboForm;
                ListItemCtrl.SetSelectedValue(ref x, Request[SysModule.FILTER_FORM_ID_NAME]);
            }
            if (!string.IsNullOrEmpty(Request[SysModule.FILTER_FORM_NUMBER_NAME])) txtFN.Text = HttpUtility.UrlDecode(Request[SysModule.FILTER_FORM_NUMBER_NAME]);
            if (!string.IsNullOrEmpty(Request[SysModule.FILTER_WORK_USER_NAME_NAME])) txtWorkUser.Text = HttpUtility.UrlDecode(Request[SysModule.FILTER_WORK_USER_NAME_NAME]);
            if (!string.IsNullOrEmpty(Request[SysModule.FILTER_DESCRIPT_NAME])) txtDescript.Text = HttpUtility.UrlDecode(Request[SysModule.FILTER_DESCRIPT_NAME]);
        }
    }
}
