/*
 * Shows the current user's payable lists on two tabs, picking the enabled or disabled list from
 * the "dis" query value. Page_Init marks the active tab and builds both tab links from the current
 * parameters. Page_Load checks the user's payable right. If the right is present, it fills the
 * form dropdown and the chosen list, then restores the filter values from the request. The filter
 * buttons filter nothing on postback: they rebuild parameters and hand them to CtrlPage.Go, and
 * the values are read back on the next non-postback load.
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
using SignFlow.BusinessLayer.Module;
using Sys.BusinessLayer.Info;

namespace UI.SignFlow.Web.Form.Payable
{
    public partial class _Default : System.Web.UI.Page
    {
        protected void Page_Init(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                WebParam nP = new WebParam(true);

                // Only a "dis" value of exactly "1" selects the second tab; any other value, or
                // none, falls back to the first tab.
                if (Request["dis"]=="1")
                {
                    td2.Attributes.Add("class","current");
                }
                else
                {
                    td1.Attributes.Add("class", "current");
                }
                // Each link appends its own dis value after the current parameters, so the tab
                // choice is carried in the query string.
                a1.HRef = "?"+nP.ToString()+"&dis=0";
                a2.HRef = "?" + nP.ToString() + "&dis=1";
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                if (SysModule.VerifyHasPayableRight(SysSessions.default_UserNo))
                {
                    // Uses the same rule as Page_Init, so the highlighted tab and the loaded list
                    // agree.
                    bool DisabledFlag = (Request["dis"] == "1" ? true : false);
                    LoadOnDefault(DisabledFlag);
                    MenuID mMenu = new MenuID();
                    if (mMenu.HasKey("ShowButton"))
                    {
                        if (mMenu.GetVal("ShowButton").Equals("1"))
                        {
                            // ShowButton keeps its markup value unless the menu setting exists and
                            // equals "1".
                            ShowButton.Value = "1";
                        }
                    }
                }
                else
                {
                    MessagePanel1.Show("您沒有權限執行報支，請洽系統管理人員。", TM.ServerControl.MessagePanelIcon.Warning);
                    // No list or dropdown is loaded on this branch, so only the warning is shown.
                    filter.Visible = false;
                }
            }
        }

        protected void btnFilter_Click(object sender, EventArgs e)
        {
            WebParam nP = new WebParam(true);
            // The dis value is re-added so filtering stays on the current tab.
            if (Request["dis"] == "1") nP.Add("dis", 1);
            else nP.Add("dis", 0);
            if (cboForm.SelectedValue.Length > 0)
            {
                nP.Add(SysModule.FILTER_FORM_ID_NAME, cboForm.SelectedValue);
            }
            if (txtFN.Text.Trim().Length > 0)
            {
                // The form number is URL-encoded here and decoded in AfterLoadOnDefault, so the
                // text box shows the typed text after the round trip.
                nP.Add(SysModule.FILTER_FORM_NUMBER_NAME, HttpUtility.UrlEncode(txtFN.Text));
            }
            CtrlPage.Go(nP);
        }

        protected void btnClrFilter_Click(object sender, EventArgs e)
        {
            WebParam nP = new WebParam(true);
            CtrlPage.Go(nP);
        }

        private void LoadFormList()
        {
            SQLScript nDB = new SQLScript();
            nDB.SQL = "SELECT FormID, FormName FROM sfwForm ORDER BY SortCode";
            System.Data.DataTable dt = CtrlDB.ExecQuery(nDB);
            // The "全部" item has an empty value, which btnFilter_Click treats as no form filter.
            cboForm.Items.Add(new System.Web.UI.WebControls.ListItem("全部", string.Empty));
            TM.Controller.CtrlWebControl.ListItemCtrl.ImportItems(ref cboForm, dt, 1, 0);
        }

        private void LoadOnDefault(bool DisabledFlag)
        {
            LoadFormList();

            if (DisabledFlag)
            {
                ucdispayablelist.LoadList(SysSessions.default_UserNo);
            }
            else
            {
                ucpayablelist.LoadList(SysSessions.default_UserNo);
            }

            // This call must come after LoadFormList so that the requested form ID has a loaded
            // item to match.
            AfterLoadOnDefault();
        }

        protected void AfterLoadOnDefault()
        {
            if (!string.IsNullOrEmpty(Request[SysModule.FILTER_FORM_ID_NAME]))
            {
                Control mCtrl = cboForm;
                TM.Controller.CtrlWebControl.ListItemCtrl.SetSelectedValue(ref mCtrl, Request[SysModule.FILTER_FORM_ID_NAME]);
            }
            if (!string.IsNullOrEmpty(Request[SysModule.FILTER_FORM_NUMBER_NAME]))
            {
                txtFN.Text = HttpUtility.UrlDecode(Request[SysModule.FILTER_FORM_NUMBER_NAME]);
            }
        }
    }
}
