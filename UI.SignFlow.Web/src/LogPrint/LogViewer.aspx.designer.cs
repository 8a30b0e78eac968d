namespace UI.SignFlow.Web.LogPrint
{
    public partial class LogViewer
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::UI.SignFlow.Web.LogPrint.ascx.UCLogListDetail ucloglistdtl;
    }
}
