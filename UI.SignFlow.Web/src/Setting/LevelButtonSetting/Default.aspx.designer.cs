namespace UI.SignFlow.Web.Setting.LevelButtonSetting
{
    public partial class Default
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.RadioButtonList rdosForm;
        protected global::System.Web.UI.WebControls.DropDownList cboLevelSwitch;
        protected global::System.Web.UI.WebControls.GridView grid;
        protected global::TM.ServerControl.MessagePanel MessagePanel1;
        protected global::System.Web.UI.WebControls.Button btnSave;
    }
}
