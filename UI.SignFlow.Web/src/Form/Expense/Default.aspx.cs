/*
 * Hosts the expense list control and fills it only on the first request, with the to-do items of
 * SysSessions.default_UserSysNo.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using TM.Controller;
using Sys.BusinessLayer.Info;


namespace UI.SignFlow.Web.Form.Expense
{
    public class _Default : System.Web.UI.Page
    {
        protected HtmlForm form1;
        protected UI.SignFlow.Web.Form.Expense.ascx.UCExpenseList ucexpenselist;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Binding only on the first request leaves postbacks to restore the grid from view
            // state before its row commands run.
            if (!IsPostBack)
            {
                LoadOnDefault();
            }
        }

        private void LoadOnDefault()
        {
            ucexpenselist.LoadList( SysSessions.default_UserSysNo );
        }
    }
}
