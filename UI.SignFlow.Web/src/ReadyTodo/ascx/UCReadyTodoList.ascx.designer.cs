namespace UI.SignFlow.Web.ReadyTodo.ascx
{
    public partial class UCReadyTodoList
    {
        protected global::System.Web.UI.WebControls.GridView grid;
        protected global::TM.ServerControl.PagerStyle1 pager;
    }
}
