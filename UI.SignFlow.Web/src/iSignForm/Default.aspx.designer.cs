namespace UI.SignFlow.Web.iSignForm
{
    public partial class Default
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.Literal ltFormNumber;

        protected global::System.Web.UI.WebControls.Literal ltDescript;

        protected global::UI.SignFlow.Web.iSignForm.ascx.UCSignRec ucsignrec;
    }
}
