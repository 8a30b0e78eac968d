namespace UI.SignFlow.Web.LogPrint.ascx
{
    public partial class UCLogList
    {
        protected global::System.Web.UI.WebControls.GridView grid;

        protected global::TM.ServerControl.PagerStyle1 pager;
    }
}
