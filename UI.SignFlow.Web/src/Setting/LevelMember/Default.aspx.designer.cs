namespace UI.SignFlow.Web.Setting.LevelMember
{
    public partial class _Default
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.RadioButtonList rdosForm;

        protected global::System.Web.UI.WebControls.GridView grid;

        protected global::System.Web.UI.WebControls.Repeater memberlist;
    }
}
