namespace UI.SignFlow.Web.Done.ascx
{
    public partial class UCDoneList
    {
        protected global::System.Web.UI.WebControls.GridView grid;
        protected global::TM.ServerControl.PagerStyle1 pager;
    }
}
