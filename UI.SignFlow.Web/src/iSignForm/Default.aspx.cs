/*
 * On first load, shows the form number and description of the sfwRecMain record named by the FID
 * and PK query values, then has the sign-record control list that form's levels.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using SELMEREN.SignFlow.DataAccessLayer.ColumnModel;
using SELMEREN.SignFlow.DataAccessLayer.TableModel;
using TM.Controller;
using SysTable = SELMEREN.SignFlow.DataAccessLayer.TableModel.SysTable;

namespace UI.SignFlow.Web.iSignForm
{
    public partial class Default : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                string FormID = Request["FID"];
                string FormPK = Request["PK"];
                // When no main record exists, the two literals stay empty, but the sign record
                // list is still loaded.
                DataTable dt = SysTable.sfwRecMain.GetDataRow(FormID,FormPK);
                if (dt.Rows.Count>0)
                {
                    DataRow dr = dt.Rows[0];
                    ltFormNumber.Text = CtrlDataRow.GetVal(ref dr, sfwRecMain.FormNumber);
                    ltDescript.Text = CtrlDataRow.GetVal(ref dr, sfwRecMain.Descript);
                }
                ucsignrec.LoadList(Request["FID"], Request["PK"]);
            }
        }
    }
}
