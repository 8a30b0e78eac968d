/*
 * Loads the detail list on every request, postbacks included, passing the raw FID and PK
 * query-string values to ucloglistdtl.LoadList.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace UI.SignFlow.Web.LogPrint
{
    public partial class LogViewer : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            ucloglistdtl.LoadList(Request["FID"], Request["PK"]);
        }

        protected void btnPrint_Click(object sender, EventArgs e)
        {

        }
    }
}
