/*
 * Shows the to-do list of unfinished forms that are waiting at a level the given payCode user can
 * pass or decide. The list can be narrowed by query-string filters and is paged. LoadList turns
 * the request values into a filter dictionary and calls LoadListData with the pager's row range.
 * It then binds the grid and sets the pager's record count. If a later page comes back empty, it
 * goes back to page one.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Collections.Generic;
using TM.Controller;
using TM.ServerControl;
using SignFlow.BusinessLayer.Module;

namespace UI.SignFlow.Web.ReadyTodo.ascx
{
    public partial class UCReadyTodoList : System.Web.UI.UserControl
    {
        #region Private Methods

        /// <summary>
        /// Runs a single batch. It numbers every matching row into the temp table #TB and then
        /// returns only the rows from BeginRowID to EndRowID inclusive, each carrying the total
        /// count. RowCount stays 0 when that window is empty, even if other pages hold rows.
        /// </summary>
        private DataTable LoadListData(int BeginRowID, int EndRowID, out int RowCount,string payCode, Dictionary<string, string> Filter)
        {
            RowCount = 0;
            SQLScript script = new SQLScript();
            DBParam param = new DBParam();
            script.SQL = "SELECT";
            // RowID 1 is the newest flow. For example, BeginRowID 11 and EndRowID 20 return the
            // 11th to 20th newest rows.
            script.SQL = "ROW_NUMBER() OVER (ORDER BY 流程開始時間 DESC) AS RowID";
            script.SQL = ",*";
            script.SQL = "INTO #TB";
            script.SQL = "FROM (";
            script.SQL = "\tSELECT";
            script.SQL = "\tTB1.FormID AS FormID";
            script.SQL = "\t,TB1.FormPK AS FormPK";
            script.SQL = "\t,FormNumber AS '請購編號'";
            script.SQL = "\t,(SELECT FormName FROM sfwForm WHERE FormID = TB1.FormID) AS '表單類型名稱'";
            script.SQL = "\t,TB1.WorkUserName AS '承辦人'";
            script.SQL = "\t,TB1.Descript AS '說明'";
            script.SQL = "\t,TB1.CreateDTime AS '流程開始時間'";
            // A form sitting at its lowest LevelID is labelled '第一關'. Any other level shows that
            // level's LevelName.
            script.SQL = "\t,(CASE TB1.LevelID";
            script.SQL = "\t\tWHEN (SELECT TOP 1 LevelID FROM sfwLevel WHERE FormID = TB1.FormID ORDER BY LevelID) THEN '第一關'";
            script.SQL = "\t\tELSE (SELECT LevelName FROM sfwLevel WHERE FormID = TB1.FormID AND LevelID = TB1.LevelID)";
            script.SQL = "\tEND) AS '目前表單位置'";
            // TB1 pairs each unfinished form with every level of its form type. The right join,
            // together with RD.LevelID IS NULL, keeps only the levels that have no sfwRecDtl
            // record yet for that form and PK.
            script.SQL = "\tFROM sfwRecDtl RD RIGHT JOIN (";
            script.SQL = "\t\tSELECT ";
            script.SQL = "\t\tRM.FormPK";
            script.SQL = "\t\t,RM.FormNumber";
            script.SQL = "\t\t,RM.FinishFlag";
            script.SQL = "\t\t,RM.WorkUserName";
            script.SQL = "\t\t,RM.Descript";
            script.SQL = "\t\t,CreateDTime";
            script.SQL = "\t\t,L.*";
            script.SQL = "\t\tFROM sfwRecMain RM JOIN sfwLevel L";
            script.SQL = "\t\t\tON RM.FormID = L.FormID";
            // ISNULL makes a null FinishFlag count as unfinished.
            script.SQL = "\t\tWHERE ISNULL(RM.FinishFlag,'0') = '0'--表單未完成";
            script.SQL = "\t)TB1";
            script.SQL = "\t\tON TB1.FormID = RD.FormID";
            script.SQL = "\t\tAND TB1.FormPK = RD.FormPK";
            script.SQL = "\t\tAND TB1.LevelID = RD.LevelID";
            script.SQL = "\tWHERE RD.LevelID IS NULL";
            // A level is kept only if payCode appears for it in the pass-user, dynamic pass-user
            // or decide-user table.
            script.SQL = "\tAND TB1.LevelID IN ( --依目前關卡鎖定範圍";
            script.SQL = "\t\tSELECT L.LevelID";
            script.SQL = "\t\tFROM sfwLevel L LEFT JOIN sfwLevelPassUsers LPU";
            script.SQL = "\t\t\tON L.FormID = LPU.FormID";
            script.SQL = "\t\t\tAND L.LevelID = LPU.LevelID";
            script.SQL = "\t\tLEFT JOIN sfwLevelPassUsersDync LPUD";
            script.SQL = "\t\t\tON L.FormID = LPUD.FormID";
            script.SQL = "\t\t\tAND L.LevelID = LPUD.LevelID";
            script.SQL = "\t\tLEFT JOIN sfwLevelDecideUsers LDU";
            script.SQL = "\t\t\tON L.FormID = LDU.FormID";
            script.SQL = "\t\t\tAND L.LevelID = LDU.LevelID";
            script.SQL = "\t\tWHERE L.FormID = TB1.FormID AND (LPU.payCode = @payCode OR LPUD.payCode = @payCode OR LDU.payCode = @payCode) --使用者系統號";
            script.SQL = "\t)";
            script.SQL = ")TB";
            // WHERE 1=1 lets each optional filter below begin with AND.
            script.SQL = "WHERE 1=1";

            if (Filter.ContainsKey("FormID"))
            {
                script.SQL = "AND FormID = @FormID";
                param.Add("@FormID", Filter["FormID"]);
            }
            // The form-number, handler and description filters are substring matches, and their
            // values are bound as parameters.
            if (Filter.ContainsKey("FormNumber"))
            {
                script.SQL = "AND 請購編號 LIKE '%' + @FormNumber + '%'";
                param.Add("@FormNumber", Filter["FormNumber"]);
            }
            if (Filter.ContainsKey("WorkUserName"))
            {
                script.SQL = "AND ( 承辦人 LIKE '%' + @WorkUserName + '%'";
                param.Add("@WorkUserName", Filter["WorkUserName"]);
                script.SQL = ")";
            }
            if (Filter.ContainsKey("Descript"))
            {
                script.SQL = "AND 說明 LIKE '%' + @Descript + '%'";
                param.Add("@Descript", Filter["Descript"]);
            }
            // Grouping on every output column folds identical rows into one before ROW_NUMBER
            // numbers them.
            script.SQL = "GROUP BY FormID, FormPK, 表單類型名稱, 承辦人, 請購編號, 說明, 流程開始時間, 目前表單位置";
            script.SQL = "ORDER BY 流程開始時間 DESC";
            // The second statement repeats the total row count of #TB on every returned row, and
            // the code reads it from the first row.
            script.SQL = "SELECT (SELECT COUNT(*) FROM #TB) AS [RowCount], *";
            script.SQL = "FROM #TB WHERE RowID BETWEEN @BeginRowID AND @EndRowID ORDER BY RowID";
            param.Add("@BeginRowID", BeginRowID);
            param.Add("@EndRowID", EndRowID);
            param.Add("@payCode", payCode);
            DataTable data = CtrlDB.ExecQuery(script, param);
            if (data.Rows.Count > 0)
                int.TryParse(data.Rows[0]["RowCount"].ToString(), out RowCount);
            return data;
        }

        #endregion

        public void LoadList(string payCode)
        {
            int rowCount;
            Dictionary<string, string> filter = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(Request[SysModule.FILTER_FORM_ID_NAME]))
            {
                // A form filter is applied only when the value is a name defined in SignFlowForm.
                // Any other value is silently ignored.
                if (Enum.IsDefined(typeof(SignFlowForm), Request[SysModule.FILTER_FORM_ID_NAME]))
                {
                    filter.Add("FormID", Request[SysModule.FILTER_FORM_ID_NAME]);
                }
            }
            if (!string.IsNullOrEmpty(Request[SysModule.FILTER_FORM_NUMBER_NAME]))
                filter.Add("FormNumber", HttpUtility.UrlDecode(Request[SysModule.FILTER_FORM_NUMBER_NAME].Trim()));
            if (!string.IsNullOrEmpty(Request[SysModule.FILTER_WORK_USER_NAME_NAME]))
                filter.Add("WorkUserName", HttpUtility.UrlDecode(Request[SysModule.FILTER_WORK_USER_NAME_NAME]));
            if (!string.IsNullOrEmpty(Request[SysModule.FILTER_DESCRIPT_NAME]))
                filter.Add("Descript", HttpUtility.UrlDecode(Request[SysModule.FILTER_DESCRIPT_NAME]));
            DataTable data = LoadListData(pager.BeginRowID, pager.EndRowID, out rowCount,payCode, filter);
            CtrlWebControl.GridCtrl.SetDataSourceAndBind(ref grid, data);
            if (rowCount > 0)
                pager.RecordCount = rowCount;
            else
            {
                // An empty result on a page after the first reloads with the page index parameter
                // set to 1, so narrowing the filter never leaves the user on an empty page.
                if (pager.CurrentPageIndex > 1)
                {
                    WebParam param = new WebParam();
                    param.UseCurrent();
                    param.Add(pager.PageIndexParameterName, 1);
                    CtrlPage.Go(param);
                }
                // The pager is hidden whenever no rows were counted.
                pager.Visible = false;
            }
        }
    }
}
