namespace UI.SignFlow.Web.Procs.SyncExpense
{
    public partial class Default
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
