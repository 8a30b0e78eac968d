/*
 * Loads one page of finished sign-flow records for the decide list. LoadList turns request
 * parameters into a small filter dictionary. LoadListData turns that dictionary into a
 * parameterized query that numbers all matches into the temporary table #TB, newest ExecDate
 * first. It then returns only the rows in the pager's RowID window, with the total match count
 * repeated on each row. LoadList binds that page to the grid and gives the total to the pager.
 */
namespace UI.SignFlow.Web.Decide.ascx
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using System.Web.UI.HtmlControls;
    using System.Collections.Generic;
    using TM.Controller;
    using TM.ServerControl;
    using global::SignFlow.BusinessLayer.Module;
    using SELMEREN.SignFlow.DataAccessLayer.ColumnModel;
    using SELMEREN.SignFlow.DataAccessLayer.TableModel;
    using Sys.BusinessLayer.Info;

    public class UCDecideList : System.Web.UI.UserControl
    {
        protected GridView grid;
        protected PagerStyle1 pager;

        /// <summary>
        /// BeginRowID and EndRowID are both inclusive because of BETWEEN: with 37 matches, 11 and
        /// 20 return rows 11 to 20, and RowCount comes back as 37.
        /// </summary>
        private DataTable LoadListData(int BeginRowID, int EndRowID, out int RowCount, Dictionary<string, string> Filter)
        {
            RowCount = 0;

            SQLScript sql = new SQLScript();
            DBParam param = new DBParam();
            
            sql.SQL = "SELECT";
            sql.SQL = "ROW_NUMBER() OVER (ORDER BY ExecDate DESC) AS RowID";
            sql.SQL = ",FormID";
            sql.SQL = ",FormPK";
            sql.SQL = ",FormNumber AS '請購編號'";
            sql.SQL = ",(SELECT FormName FROM sfwForm WHERE FormID = RM.FormID) AS '表單名稱'";
            sql.SQL = ",WorkUserName AS '承辦人'";
            sql.SQL = ",Descript AS '說明'";
            sql.SQL = ",ExecDate AS 決行日";
            sql.SQL = ",CreateDTime AS '流程開始時間'";
            sql.SQL = ",ExecUserName AS '決行人員'";
            sql.SQL = ",ExecDate AS '決行日期'";
            sql.SQL = "INTO #TB";
            sql.SQL = "FROM sfwRecMain RM";
            // Only finished records qualify; a NULL FinishFlag counts as '0' and is excluded.
            sql.SQL = "WHERE ISNULL(FinishFlag,'0') = '1'";

            if (Filter.ContainsKey("FormID"))
            {
                sql.SQL = "AND FormID = @FormID";
                param.Add("@FormID", Filter["FormID"]);
            }

            if (Filter.ContainsKey("FormNumber"))
            {
                // The text stays a parameter and the wildcards are added in SQL, so the value
                // matches anywhere inside FormNumber.
                sql.SQL = "AND FormNumber LIKE '%' + @FormNumber + '%'";
                param.Add("@FormNumber", Filter["FormNumber"]);
            }

            if (Filter.ContainsKey("WorkUserName"))
            {
                // When both the name filter and the current-user filter are present, they are
                // joined with OR inside the parentheses: a record passes if its handler name
                // contains the text or its handler number is the current user's.
                sql.SQL = "AND ( WorkUserName LIKE '%' + @WorkUserName + '%'";
                param.Add("@WorkUserName", Filter["WorkUserName"]);

                if (Filter.ContainsKey("WorkUserNo"))
                {
                    sql.SQL = "OR WorkUserNo = @WorkUserNo";
                    param.Add("@WorkUserNo", Filter["WorkUserNo"]);
                }

                sql.SQL = ")";
            }
            else
            {
                if (Filter.ContainsKey("WorkUserNo"))
                {
                    sql.SQL = "AND WorkUserNo = @WorkUserNo";
                    param.Add("@WorkUserNo", Filter["WorkUserNo"]);
                }
            }
            
            if (Filter.ContainsKey("Descript"))
            {
                sql.SQL = "AND Descript LIKE '%' + @Descript + '%'";
                param.Add("@Descript", Filter["Descript"]);
            }
            sql.SQL = "ORDER BY ExecDate DESC";
            

            // Repeating the total on every row lets one round trip return both the page and the
            // count for the pager.
            sql.SQL = "SELECT (SELECT COUNT(*) FROM #TB) AS [RowCount], *";
            sql.SQL = "FROM #TB WHERE RowID BETWEEN @BeginRowID AND @EndRowID ORDER BY RowID";
            param.Add("@BeginRowID", BeginRowID);
            param.Add("@EndRowID", EndRowID);
            DataTable Datum = CtrlDB.ExecQuery(sql, param);

            // An empty page leaves RowCount at 0, which LoadList treats as no matches.
            if (Datum.Rows.Count > 0) int.TryParse(Datum.Rows[0]["RowCount"].ToString(), out RowCount);

            return Datum;
        }

        public void LoadList()
        {
            int RecordCount;

            Dictionary<string, string> Filter = new Dictionary<string, string>();

            if (!string.IsNullOrEmpty(Request[SysModule.FILTER_FORM_ID_NAME]))
            {
                // Enum.IsDefined with a string compares case-sensitively against SignFlowForm
                // member names, so a form ID that is not one of those names is dropped and the
                // list is not filtered by form.
                if (Enum.IsDefined(typeof(SignFlowForm), Request[SysModule.FILTER_FORM_ID_NAME]))
                {
                    Filter.Add("FormID", Request[SysModule.FILTER_FORM_ID_NAME]);
                }
            }

            // Only the form number is trimmed before decoding; the other text values are used as
            // decoded.
            if (!string.IsNullOrEmpty(Request[SysModule.FILTER_FORM_NUMBER_NAME])) Filter.Add("FormNumber", HttpUtility.UrlDecode(Request[SysModule.FILTER_FORM_NUMBER_NAME].Trim()));
            if (!string.IsNullOrEmpty(Request[SysModule.FILTER_WORK_USER_NAME_NAME])) Filter.Add("WorkUserName", HttpUtility.UrlDecode(Request[SysModule.FILTER_WORK_USER_NAME_NAME]));
            if (!string.IsNullOrEmpty(Request[SysModule.FILTER_DESCRIPT_NAME])) Filter.Add("Descript", HttpUtility.UrlDecode(Request[SysModule.FILTER_DESCRIPT_NAME]));


            if (Request[SysModule.FILTER_I_AM_APPLICANT_NAME] == "1")
            {
                // The "mine" flag becomes the session user's system number, matched against
                // WorkUserNo.
                Filter.Add("WorkUserNo", SysSessions.default_UserSysNo.ToString());
            }
            

            DataTable dt = LoadListData(pager.BeginRowID, pager.EndRowID, out RecordCount, Filter);
            CtrlWebControl.GridCtrl.SetDataSourceAndBind(ref grid, dt);

            if (RecordCount > 0)
            {
                pager.RecordCount = RecordCount;
            }
            else
            {
                // No rows on a page above 1, for example after a narrower filter leaves fewer
                // pages, sends the request back to page 1 with the other current parameters kept;
                // on page 1 the pager is just hidden.
                if (pager.CurrentPageIndex > 1)
                {
                    WebParam wp = new WebParam();
                    wp.UseCurrent();
                    wp.Add(pager.PageIndexParameterName, 1);
                    CtrlPage.Go(wp);
                }
                pager.Visible = false;
            }
        }
    }
}
