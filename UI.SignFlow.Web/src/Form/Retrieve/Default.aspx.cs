/*
 * Shows the current user's list of decided request-stage cases, loading it only on the page's
 * first request.
 */
namespace UI.SignFlow.Web.Form.Retrieve
{
    using System;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using System.Web.UI.HtmlControls;
    using TM.Controller;
    using TM.ServerControl;
    using global::SignFlow.BusinessLayer.Module;
    using SELMEREN.SignFlow.DataAccessLayer.ColumnModel;
    using SELMEREN.SignFlow.DataAccessLayer.TableModel;
    using Sys.BusinessLayer.Info;

    public class Default : System.Web.UI.Page
    {
        protected HtmlForm form1;
        protected UI.SignFlow.Web.Form.Retrieve.ascx.UCRetrieveList ucretrievelist;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {

                LoadOnDefault();
            }
        }

        private void LoadOnDefault()
        {
            // The session user number becomes the ExecUserNo filter, so only cases this user
            // decided are listed.
            ucretrievelist.LoadList(SysSessions.default_UserSysNo);
        }
    }
}
