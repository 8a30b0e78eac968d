namespace UI.SignFlow.Web.Form.Payable
{
    public partial class _Default
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.HiddenField ShowButton;

        protected global::System.Web.UI.HtmlControls.HtmlTableCell td1;

        protected global::System.Web.UI.HtmlControls.HtmlAnchor a1;

        protected global::System.Web.UI.HtmlControls.HtmlTableCell td2;

        protected global::System.Web.UI.HtmlControls.HtmlAnchor a2;

        protected global::System.Web.UI.WebControls.Panel filter;

        protected global::System.Web.UI.WebControls.DropDownList cboForm;

        protected global::System.Web.UI.WebControls.TextBox txtFN;

        protected global::System.Web.UI.WebControls.Button btnFilter;

        protected global::System.Web.UI.WebControls.Button btnClrFilter;

        protected global::TM.ServerControl.MessagePanel MessagePanel1;

        protected global::UI.SignFlow.Web.Form.Payable.ascx.UCPayableList ucpayablelist;

        protected global::UI.SignFlow.Web.Form.Payable.ascx.UCDisPayableList ucdispayablelist;
    }
}
