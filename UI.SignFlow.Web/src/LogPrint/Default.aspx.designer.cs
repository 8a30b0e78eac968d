namespace UI.SignFlow.Web.LogPrint
{
    public partial class _Default
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::UI.SignFlow.Web.ascx.UCMenuBar menubar;
        protected global::System.Web.UI.WebControls.DropDownList cboForm;
        protected global::System.Web.UI.WebControls.TextBox txtFN;
        protected global::System.Web.UI.WebControls.CheckBox chkMine;
        protected global::System.Web.UI.WebControls.Button btnFilter;
        protected global::System.Web.UI.WebControls.Button btnClrFilter;
        protected global::UI.SignFlow.Web.LogPrint.ascx.UCLogList loglist;
    }
}
