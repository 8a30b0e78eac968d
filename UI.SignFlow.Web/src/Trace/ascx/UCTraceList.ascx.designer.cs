namespace UI.SignFlow.Web.Trace.ascx
{
    public partial class UCTraceList
    {
        protected global::System.Web.UI.WebControls.GridView grid;

        protected global::TM.ServerControl.PagerStyle1 pager;
    }
}
