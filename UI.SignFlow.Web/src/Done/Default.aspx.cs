/*
 * Shows the handled-items list for the session user. On first load it marks the Done menu item,
 * fills the form-type dropdown, has ucdonelist load the list for the session user number, then
 * copies any filter values from the request back into the filter inputs. The list loads only when
 * the request is not a postback, so the filter and clear buttons do not refilter in place. Instead
 * they pack the inputs into a WebParam for CtrlPage.Go, and the values return as request
 * parameters under the SysModule filter names.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SignFlow.BusinessLayer.Module;
using Sys.BusinessLayer.Info;
using TM.Controller;

namespace UI.SignFlow.Web.Done
{
    /// <summary>
    /// 已辦事項
    /// </summary>
    public partial class _Default : System.Web.UI.Page
    {
        protected void Page_Init(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                //主功能列
                menubar.SetCurrentItem(Category.Done);
            }
        }
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                LoadOnDefault();
            }
        }

        #region EVENT CONTROL

        protected void btnFilter_Click(object sender, EventArgs e)
        {
            WebParam wp = new WebParam(true);
            // An empty SelectedValue means the leading "全部" item, which LoadFormList adds with an
            // empty value, so no form filter is passed.
            if (cboForm.SelectedValue.Length > 0) wp.Add(SysModule.FILTER_FORM_ID_NAME, cboForm.SelectedValue);
            // Input is trimmed before the length check, so whitespace-only text adds no parameter;
            // values are URL-encoded here and decoded when read back.
            if (txtFN.Text.Trim().Length > 0) wp.Add(SysModule.FILTER_FORM_NUMBER_NAME, HttpUtility.UrlEncode(txtFN.Text.Trim()));
            if (txtWorkUser.Text.Trim().Length > 0) wp.Add(SysModule.FILTER_WORK_USER_NAME_NAME, HttpUtility.UrlEncode(txtWorkUser.Text.Trim()));
            if (txtDescript.Text.Trim().Length > 0) wp.Add(SysModule.FILTER_DESCRIPT_NAME, HttpUtility.UrlEncode(txtDescript.Text.Trim()));
            CtrlPage.Go(wp);
        }

        protected void btnClrFilter_Click(object sender, EventArgs e)
        {
            // No filter parameters are added, so the list reloads unfiltered.
            WebParam wp = new WebParam(true);
            CtrlPage.Go(wp);
        }
        #endregion

        #region FUNCTION
        /// <summary>
        /// 載入表單類型
        /// </summary>
        private void LoadFormList()
        {
            SQLScript sql = new SQLScript();
            sql.SQL = "SELECT FormID, FormName FROM sfwForm ORDER BY SortCode";
            DataTable dt = CtrlDB.ExecQuery(sql);
            // Added before the imported rows so "全部" is the first entry.
            cboForm.Items.Add(new ListItem("全部", String.Empty));
            // Column indexes 1 and 0 refer to FormName and FormID as selected above.
            CtrlWebControl.ListItemCtrl.ImportItems(ref cboForm, dt, 1, 0);
        }
        /// <summary>
        /// 初始畫面載入
        /// </summary>
        private void LoadOnDefault()
        {
            // Must run before AfterLoadOnDefault, because selecting the requested form needs the
            // dropdown items to exist.
            LoadFormList();
            ucdonelist.LoadList(SysSessions.default_UserNo);
            AfterLoadOnDefault();
        }
        protected void AfterLoadOnDefault()
        {
            //用傳遞值設定確認結果
            if (!String.IsNullOrEmpty(Request[SysModule.FILTER_FORM_ID_NAME]))
            {
                Control CurControl = cboForm;
                CtrlWebControl.ListItemCtrl.SetSelectedValue(ref CurControl, Request[SysModule.FILTER_FORM_ID_NAME]);
            }
            if (!String.IsNullOrEmpty(Request[SysModule.FILTER_FORM_NUMBER_NAME])) txtFN.Text = HttpUtility.UrlDecode(Request[SysModule.FILTER_FORM_NUMBER_NAME]);
            if (!String.IsNullOrEmpty(Request[SysModule.FILTER_WORK_USER_NAME_NAME])) txtWorkUser.Text = HttpUtility.UrlDecode(Request[SysModule.FILTER_WORK_USER_NAME_NAME]);
            if (!String.IsNullOrEmpty(Request[SysModule.FILTER_DESCRIPT_NAME])) txtDescript.Text = HttpUtility.UrlDecode(Request[SysModule.FILTER_DESCRIPT_NAME]);
        }
        #endregion
    }
}
