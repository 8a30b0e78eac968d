namespace UI.SignFlow.Web.Procs.ToPayable
{
    public partial class _Default
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
