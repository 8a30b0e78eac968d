namespace UI.SignFlow.Web.Form.Payable.ascx
{
    public partial class UCPayableList
    {
        protected global::TM.ServerControl.MessagePanel MessagePanel1;

        protected global::System.Web.UI.WebControls.GridView grid;

        protected global::TM.ServerControl.PagerStyle1 pager;

        protected global::System.Web.UI.WebControls.HiddenField use;

        protected global::System.Web.UI.WebControls.HiddenField payurl;
    }
}
