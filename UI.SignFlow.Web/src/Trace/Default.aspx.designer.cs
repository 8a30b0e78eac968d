namespace UI.SignFlow.Web.Trace
{
    public partial class _Default
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::UI.SignFlow.Web.ascx.UCMenuBar menubar;

        protected global::System.Web.UI.WebControls.DropDownList cboForm;

        protected global::System.Web.UI.WebControls.TextBox txtFN;

        protected global::System.Web.UI.WebControls.TextBox txtWorkUser;

        protected global::System.Web.UI.WebControls.TextBox txtDescript;

        protected global::System.Web.UI.WebControls.RadioButtonList rdosFinish;

        protected global::System.Web.UI.WebControls.CheckBox chkMine;

        protected global::System.Web.UI.WebControls.Button btnFilter;

        protected global::System.Web.UI.WebControls.Button btnClrFilter;

        protected global::UI.SignFlow.Web.Trace.ascx.UCTraceList tracelist;
    }
}
