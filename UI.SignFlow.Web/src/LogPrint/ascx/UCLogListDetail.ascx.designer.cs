namespace UI.SignFlow.Web.LogPrint.ascx
{
    public partial class UCLogListDetail
    {
        protected global::System.Web.UI.WebControls.Panel progress;

        protected global::System.Web.UI.WebControls.GridView grid;
    }
}
