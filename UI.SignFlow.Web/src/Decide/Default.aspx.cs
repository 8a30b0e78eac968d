/*
 * Lists finished sign-flow records and keeps every filter in the request parameters. Page_PreInit
 * makes sure the applicant flag is always present. The two buttons build a fresh parameter set and
 * hand it to CtrlPage.Go. On a first load, LoadOnDefault fills the form dropdown, has the list
 * control load using those parameters, then copies them back into the filter inputs. The list
 * control and AfterLoadOnDefault each read the parameters separately, so a key renamed in one
 * place must be renamed in the others.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using TM.Controller;
using TM.ServerControl;
using SignFlow.BusinessLayer.Module;
using Sys.BusinessLayer.Info;
using SELMEREN.SignFlow.DataAccessLayer.ColumnModel;
using SELMEREN.SignFlow.DataAccessLayer.TableModel;

namespace UI.SignFlow.Web.Decide
{
    public class _Default : System.Web.UI.Page
    {
        protected HtmlForm form1;
        protected UI.SignFlow.Web.ascx.UCMenuBar menubar;
        protected DropDownList cboForm;
        protected TextBox txtFN;
        protected CheckBox chkMine;
        protected TextBox txtWorkUser;
        protected TextBox txtDescript;
        protected Button btnFilter;
        protected Button btnClrFilter;
        protected UI.SignFlow.Web.Decide.ascx.UCDecideList decidelist;

        /// <summary>
        /// Kept in ViewState so it survives postbacks; it reads as an empty string until something
        /// assigns it.
        /// </summary>
        public string ID
        {
            // 表單或記錄的 ID

            get { return ViewState["ID"] != null ? (string)ViewState["ID"] : string.Empty; }
            set { ViewState["ID"] = value; }
        }

        protected void Page_PreInit(object sender, EventArgs e)
        {


            if (!IsPostBack)
            {
                // A first visit without the applicant flag is sent on with it set to "1", so the
                // list starts limited to the current user's records; any value already present,
                // including "0", is left alone.
                if (Request[SysModule.FILTER_I_AM_APPLICANT_NAME] == null)
                {
                    WebParam wp = new WebParam(true);
                    wp.Add(SysModule.FILTER_I_AM_APPLICANT_NAME, "1");
                    CtrlPage.Go(wp);
                }
            }
        }

        protected void Page_Init(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                menubar.SetCurrentItem(Category.Decide);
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
            WebParam wp = new WebParam(true);
            if (cboForm.SelectedValue.Length > 0) wp.Add(SysModule.FILTER_FORM_ID_NAME, cboForm.SelectedValue);
            // Text values are trimmed and URL-encoded here; AfterLoadOnDefault and
            // UCDecideList.LoadList decode them on the way back.
            if (txtFN.Text.Trim().Length > 0) wp.Add(SysModule.FILTER_FORM_NUMBER_NAME, HttpUtility.UrlEncode(txtFN.Text.Trim()));
            if (txtWorkUser.Text.Trim().Length > 0) wp.Add(SysModule.FILTER_WORK_USER_NAME_NAME, HttpUtility.UrlEncode(txtWorkUser.Text.Trim()));
            if (txtDescript.Text.Trim().Length > 0) wp.Add(SysModule.FILTER_DESCRIPT_NAME, HttpUtility.UrlEncode(txtDescript.Text.Trim()));
            // The flag is always written, "0" or "1", so the next request never lacks it and
            // Page_PreInit does not force it back to "1".
            if (chkMine.Checked) wp.Add(SysModule.FILTER_I_AM_APPLICANT_NAME, "1"); else wp.Add(SysModule.FILTER_I_AM_APPLICANT_NAME, "0");
            
            CtrlPage.Go(wp);
        }

        protected void btnClrFilter_Click(object sender, EventArgs e)
        {
            WebParam wp = new WebParam(true);
            // Sends "0" rather than omitting the key; with the key missing, Page_PreInit would
            // turn the applicant filter back on.
            wp.Add(SysModule.FILTER_I_AM_APPLICANT_NAME, "0");

            CtrlPage.Go(wp);
        }

        /// <summary>
        /// 載入表單列表
        /// </summary>
        private void LoadFormList()
        {
            SQLScript sql = new SQLScript();
            sql.SQL = "SELECT FormID, FormName FROM sfwForm ORDER BY SortCode";
            System.Data.DataTable dt = CtrlDB.ExecQuery(sql);

            // The leading "全部" item has an empty value, so choosing it makes btnFilter_Click add
            // no form filter.
            cboForm.Items.Add(new ListItem("全部", string.Empty));
            // Column 1 of the result is FormName and column 0 is FormID, matching the order of the
            // SELECT.
            CtrlWebControl.ListItemCtrl.ImportItems(ref cboForm, dt, 1, 0);
        }

        /// <summary>
        /// 完成第一次載入表單資料前的作業
        /// </summary>
        private void LoadOnDefault()
        {
            // The dropdown must be filled before AfterLoadOnDefault tries to select the requested
            // form in it.
            LoadFormList();
            decidelist.LoadList();
            AfterLoadOnDefault();
        }

        #region Override

        protected void AfterLoadOnDefault()
        {
            // 完成第一次載入表單資料後的作業

            // 取得傳遞過來的過濾器參數

            if (!string.IsNullOrEmpty(Request[SysModule.FILTER_FORM_ID_NAME]))
            {
                // SetSelectedValue takes a ref Control, and a ref argument must be a variable of
                // exactly that type, hence the copy.
                System.Web.UI.Control formList = cboForm;
                CtrlWebControl.ListItemCtrl.SetSelectedValue(ref formList, Request[SysModule.FILTER_FORM_ID_NAME]);
            }
            if (!string.IsNullOrEmpty(Request[SysModule.FILTER_FORM_NUMBER_NAME])) txtFN.Text = HttpUtility.UrlDecode(Request[SysModule.FILTER_FORM_NUMBER_NAME]);
            if (!string.IsNullOrEmpty(Request[SysModule.FILTER_WORK_USER_NAME_NAME])) txtWorkUser.Text = HttpUtility.UrlDecode(Request[SysModule.FILTER_WORK_USER_NAME_NAME]);
            if (!string.IsNullOrEmpty(Request[SysModule.FILTER_DESCRIPT_NAME])) txtDescript.Text = HttpUtility.UrlDecode(Request[SysModule.FILTER_DESCRIPT_NAME]);
            // Only the exact value "1" ticks the box, the same test UCDecideList uses to add the
            // current-user filter.
            if (Request[SysModule.FILTER_I_AM_APPLICANT_NAME] == "1") chkMine.Checked = true;

        }

        #endregion Override

        

    }
}
