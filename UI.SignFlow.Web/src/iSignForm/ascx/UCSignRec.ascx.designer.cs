namespace UI.SignFlow.Web.iSignForm.ascx
{
    public partial class UCSignRec
    {
        protected global::System.Web.UI.WebControls.Panel progress;

        protected global::System.Web.UI.WebControls.GridView grid;
    }
}
