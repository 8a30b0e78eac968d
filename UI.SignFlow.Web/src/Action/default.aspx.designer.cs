namespace UI.SignFlow.Web.Action
{
    public partial class _Default
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.HiddenField url;

        protected global::System.Web.UI.WebControls.HiddenField isredirect;

        protected global::System.Web.UI.WebControls.HiddenField redirectmsg;

        protected global::System.Web.UI.WebControls.Literal ltFormNumber;

        protected global::System.Web.UI.WebControls.Literal ltDescript;

        protected global::System.Web.UI.WebControls.PlaceHolder phattach;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl iatturl;

        protected global::UI.SignFlow.Web.Action.ascx.UCLevelProgressList progresslist;

        protected global::System.Web.UI.WebControls.TextBox txtMemo;

        protected global::UI.SignFlow.Web.Action.ascx.UCActionButton actbtns;

        protected global::TM.ServerControl.MessagePanel MessagePanel1;
    }
}
