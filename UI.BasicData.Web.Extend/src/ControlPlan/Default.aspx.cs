/*
 * Lists the plans for the session's default year in a grid, each with a checkbox, and saves the
 * checked ones as that year's control plans. On first load, LoadOnDefault queries every plan of
 * the year and marks the ones already in codControlPlanPN as checked. It then binds them to the
 * grid, or hides the container when there are none. On save, btnSave_Click reads the grid back
 * through CT and, in one transaction, deletes the year's codControlPlanPN rows and inserts one row
 * per checked plan. It then shows a message and refreshes the page.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using TM.Controller;
using Sys.BusinessLayer.Info;

namespace UI.BasicData.Web.Extend.ControlPlan
{
    public class _Default : System.Web.UI.Page
    {
        protected HtmlForm form1;
        protected PlaceHolder container;
        protected GridView grid;
        protected Button btnSave;
        protected TM.ServerControl.MessagePanel MessagePanel1;

        /// <summary>
        /// Builds a new three-entry mapping on each read, which GridCtrl.ToTable uses to turn the
        /// grid into a DataTable with the codCodeVer, plnPlanCode and checked columns read in
        /// btnSave_Click.
        /// </summary>
        protected ComparisonTable CT
        {
            get {
                ComparisonTable vTable = new ComparisonTable();

                vTable.Add("codCodeVer", "ccv", DataType.Int);
                vTable.Add("plnPlanCode", "ppc", DataType.String);
                vTable.Add("checked", "chkFlag", DataType.Bool);

                return vTable;
            }
        }

        protected void Page_Load(object sender, System.EventArgs e)
        {
            // The grid is bound only on first load, so a postback does not rebind it and discard
            // the user's checkbox changes before btnSave_Click reads them.
            if (!IsPostBack)
            {
                LoadOnDefault();
            }
        }
        protected void btnSave_Click(object sender, System.EventArgs e)
        {
            DataTable dt = CtrlWebControl.GridCtrl.ToTable(ref this.grid, CT);
            DataRow[] rows = dt.Select("checked = true");

            SQLScript script = new SQLScript();

            using (SqlConnection conn = CtrlDB.DefaultSqlConnection)
            {
                conn.Open();

                SqlTransaction Trans = conn.BeginTransaction();

                try
                {
                    // The whole year is cleared first, so unchecked plans drop out, and if nothing
                    // is checked the year is left with no control plans.
                    script.SQL = "DELETE FROM codControlPlanPN WHERE codCodeVer = @codCodeVer";

                    DBParam param = new DBParam();
                    param.Add("@codCodeVer", SysSessions.default_Year);

                    CtrlDB.ExecNonQuery(script, param, ref Trans);

                    script.Clear();
                    // Values are supplied by position, so the table's first two columns receive
                    // the version and the plan code.
                    script.SQL = "INSERT INTO codControlPlanPN SELECT @codCodeVer,@plnPlanCode";

                    foreach (DataRow r in rows)
                    {
                        DataRow row = r;

                        param.Clear();
                        param.Add("@codCodeVer", CtrlDataRow.GetObject(ref row, "codCodeVer"));
                        param.Add("@plnPlanCode", CtrlDataRow.GetObject(ref row, "plnPlanCode"));

                        CtrlDB.ExecNonQuery(script, param, ref Trans);
                    }

                    // The commit is reached only after the delete and every insert succeed; an
                    // exception skips it and propagates.
                    Trans.Commit();
                }
                catch (Exception)
                {
                    throw;
                }
            }

            this.MessagePanel1.Show("列管計畫儲存完成。", TM.ServerControl.MessagePanelIcon.Secondary);
            CtrlPage.Refresh();
        }
        /// <summary>
        /// 頁面初始化動作
        /// </summary>
        private void LoadOnDefault()
        {
            SQLScript script = new SQLScript();

            script.SQL = "SELECT";
            script.SQL = "PN.codCodeVer";
            script.SQL = ",PN.plnPlanCode";
            script.SQL = ",PN.plnPlanName";
            script.SQL = ",(SELECT ppcName";
            script.SQL = "\tFROM codPlanProjectCategory ";
            script.SQL = "\tWHERE ppcCode = (";
            script.SQL = "\t\tSELECT plnPrjCategory ";
            script.SQL = "\t\tFROM codPlanDtlPN";
            // Both columns are matched as one text key; for example, version 105 and plan A01 both
            // become "105:A01". The subquery must return at most one row, or SQL Server rejects
            // the = comparison.
            script.SQL = "\t\tWHERE CONVERT(VARCHAR(10),codCodeVer) + ':' + plnPlanCode = CONVERT(VARCHAR(10),PN.codCodeVer) + ':' + PN.plnPlanCode";
            script.SQL = ")) AS ppcName";
            // A plan is marked checked exactly when the left join finds a matching row in
            // codControlPlanPN.
            script.SQL = ",(CASE WHEN CPN.plnPlanCode IS NULL THEN CONVERT(BIT,0)";
            script.SQL = "\tELSE CONVERT(BIT,1) END) AS checked";
            script.SQL = "FROM codPlanCodePN PN LEFT JOIN codControlPlanPN CPN";
            script.SQL = "\tON PN.codCodeVer = CPN.codCodeVer";
            script.SQL = "\tAND PN.plnPlanCode = CPN.plnPlanCode";
            script.SQL = "WHERE PN.codCodeVer = @codCodeVer";
            // Column 4 is ppcName, so plans are ordered by category name, descending.
            script.SQL = "ORDER BY 4 DESC";

            DBParam param = new DBParam();
            param.Add("@codCodeVer", SysSessions.default_Year);

            DataTable dt = CtrlDB.ExecQuery(script, param);

            if (dt.Rows.Count > 0)
            {
                this.grid.DataSource = dt;
                this.grid.DataBind();
            }
            else
            {
                // Hiding the container leaves only the message, which asks the unit to create its
                // plan data for that year first.
                this.container.Visible = false;
                this.MessagePanel1.Show("民國 " + SysSessions.default_Year + " 年度沒有任何計畫資料，請先建立貴單位的計畫基本資料。", TM.ServerControl.MessagePanelIcon.Secondary);
            }
        }
    }
}
