namespace UI.SignFlow.Web.QA
{
    public partial class Default
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::UI.SignFlow.Web.ascx.UCMenuBar menubar;
    }
}
