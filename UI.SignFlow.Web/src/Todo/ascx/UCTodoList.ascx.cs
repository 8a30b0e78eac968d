/*
 * Lists, one page at a time, the unfinished sign-flow records waiting at a level where the given
 * payCode may act, and opens the action page for a chosen row. LoadList gathers optional filters
 * from the request and passes them to LoadListData, which runs a paged query and returns the page
 * along with the total count. The page is bound to grid and the total goes to pager.
 * grid_RowCommand reads the clicked row back out of grid through CT and adds a check code to the
 * link.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Web;
using TM.Controller;
using static TM.Controller.CtrlWebControl;
using TM.ServerControl;
using System.Web.UI;
using System.Web.UI.WebControls;
using SignFlow.BusinessLayer.Module;

namespace UI.SignFlow.Web.Todo.ascx
{
    public class UCTodoList : System.Web.UI.UserControl
    {
        protected GridView grid;
        protected PagerStyle1 pager;

        protected void Page_Load(object sender, EventArgs e)
        {
           
        }

        /// <summary>
        /// 比較表
        /// </summary>
        protected ComparisonTable CT
        {
            get
            {
                // A new map is built on each access; it names the three values grid_RowCommand
                // reads back from each grid row.
                ComparisonTable c = new ComparisonTable();
                c.Add("FormID", "FID", DataType.String);
                c.Add("FormPK", "PK", DataType.String);
                c.Add("LevelID", "VID", DataType.Int);
                return c;
            }
        }

        /// <summary>
        /// 按選取動作按鈕時
        /// </summary>
        protected void grid_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            if (e.CommandName == "Action")
            {
                // The row is found through the clicked ImageButton's naming container, and its
                // RowIndex indexes the rebuilt table directly, so the table's row order must match
                // the grid's.
                GridViewRow r = (GridViewRow)((ImageButton)e.CommandSource).NamingContainer;
                DataTable dt = GridCtrl.ToTable(ref grid, CT);
                DataRow dr = dt.Rows[r.RowIndex];

                string FormID = CtrlDataRow.GetVal(ref dr, "FormID");
                string FormPK = CtrlDataRow.GetVal(ref dr, "FormPK");
                string LevelID = CtrlDataRow.GetVal(ref dr, "LevelID");
                // The check code is the six characters starting at index 25 of the MD5 text of the
                // three values joined with no separator, so FormID "A", FormPK "1" and LevelID "2"
                // hash the string "A12".
                string CheckCode = CtrlEncryption.GetMD5Text(FormID + FormPK + LevelID).Substring(25, 6);

                WebParam wp = new WebParam(true);
                wp.Add(SysModule.FORM_ID_NAME, FormID);
                wp.Add(SysModule.FORM_PK_NAME, FormPK);
                wp.Add(SysModule.LEVEL_ID_NAME, LevelID);
                wp.Add(SysModule.CHECK_CODE_NAME, CheckCode);
                CtrlPage.Go(SysModule.SignFlowAbsoluteUri + "Action/", wp);
            }
        }

        /// <summary>
        /// Returns one page of matching rows; RowCount receives the total match count that every
        /// returned row carries.
        /// </summary>
        private DataTable LoadListData(int BeginRowID, int EndRowID, out int RowCount, string payCode, Dictionary<string, string> Filter)
        {
            // Stays 0 when the page is empty, even if earlier pages hold rows.
            RowCount = 0;

            #region SQL
            SQLScript s = new SQLScript();
            DBParam p = new DBParam();

            // The script is assembled one fragment per s.SQL assignment; the first statement
            // copies every match into the temp table #TB.
            s.SQL = "SELECT";
            // RowID numbers the matches newest first, so RowID 1 is the latest CreateDTime.
            s.SQL = "ROW_NUMBER() OVER (ORDER BY CreateDTime DESC) AS RowID";
            s.SQL = ",FormID";
            s.SQL = ",FormPK";
            s.SQL = ",RM.CurrentLevelID AS LevelID";
            s.SQL = ",FormNumber AS '請購編號'";
            s.SQL = ",(SELECT FormName FROM sfwForm WHERE FormID = RM.FormID) AS '表單名稱'";
            s.SQL = ",WorkUserName AS '承辦人'";
            s.SQL = ",Descript AS '說明'";
            s.SQL = ",CreateDTime AS '流程開始時間'";
            // Falls back to the creator's name when no sending user is recorded.
            s.SQL = ",ISNULL(SendingUserName,CreateUserName) AS '送件人'";
            s.SQL = "INTO #TB";
            s.SQL = "FROM sfwRecMain RM";
            // A null FinishFlag counts as unfinished.
            s.SQL = "WHERE ISNULL(FinishFlag,'0') = '0'--表單未完成";
            // Keeps a record only when its FormID:LevelID pair names a level where payCode is
            // among the level's pass users, the pass users set for this FormPK, or the decide
            // users.
            s.SQL = "AND RM.FormID + ':' + RM.CurrentLevelID IN ( --依目前關卡鎖定範圍";
            s.SQL = "\tSELECT L.FormID + ':' + L.LevelID";
            s.SQL = "\tFROM sfwLevel L LEFT JOIN sfwLevelPassUsers LPU";
            s.SQL = "\t\tON L.FormID = LPU.FormID";
            s.SQL = "\t\tAND L.LevelID = LPU.LevelID";
            s.SQL = "\tLEFT JOIN sfwLevelPassUsersDync LPUD";
            s.SQL = "\t\tON L.FormID = LPUD.FormID";
            s.SQL = "\t\tAND L.LevelID = LPUD.LevelID";
            s.SQL = "        AND RM.FormPK = LPUD.FormPK";
            s.SQL = "\tLEFT JOIN sfwLevelDecideUsers LDU";
            s.SQL = "\t\tON L.FormID = LDU.FormID";
            s.SQL = "\t\tAND L.LevelID = LDU.LevelID";
            s.SQL = "\tWHERE 1=1";
            s.SQL = "\t--AND L.FormID = RM.FormID";
            s.SQL = "\tAND ( LPU.payCode = @payCode OR LPUD.payCode = @payCode OR LDU.payCode = @payCode)";
            s.SQL = ")";
            // A filter is added only for a key present in Filter, and each value goes in as a
            // parameter rather than into the SQL text.
            if (Filter.ContainsKey("FormID"))
            {
                s.SQL = "AND FormID = @FormID";
                p.Add("@FormID", Filter["FormID"]);
            }
            if (Filter.ContainsKey("FormNumber"))
            {
                s.SQL = "AND FormNumber LIKE '%' + @FormNumber + '%'";
                p.Add("@FormNumber", Filter["FormNumber"]);
            }
            if (Filter.ContainsKey("WorkUserName"))
            {
                s.SQL = "AND ( WorkUserName LIKE '%' + @WorkUserName + '%'";
                p.Add("@WorkUserName", Filter["WorkUserName"]);
                s.SQL = ")";
            }
            if (Filter.ContainsKey("Descript"))
            {
                s.SQL = "AND Descript LIKE '%' + @Descript + '%'";
                p.Add("@Descript", Filter["Descript"]);
            }
            s.SQL = "ORDER BY 流程開始時間 DESC";

            // Every returned row repeats the full count of #TB; with 25 matches and rows 21 to 30
            // requested, rows 21 to 25 come back, each carrying 25.
            s.SQL = "SELECT (SELECT COUNT(*) FROM #TB) AS [RowCount], *";
            s.SQL = "FROM #TB WHERE RowID BETWEEN @BeginRowID AND @EndRowID ORDER BY RowID";

            p.Add("@BeginRowID", BeginRowID);
            p.Add("@EndRowID", EndRowID);
            p.Add("@payCode", payCode);
            #endregion

            DataTable dt = CtrlDB.ExecQuery(s, p);
            // The count is read from the first row only; TryParse leaves 0 if parsing fails.
            if (dt.Rows.Count > 0) int.TryParse(dt.Rows[0]["RowCount"].ToString(), out RowCount);
            return dt;
        }


        public void LoadList(string payCode)
        {
            int TotalRowCount;

            Dictionary<string, string> d = new Dictionary<string, string>();
            #region 把 QS Enum 過濾
            if (!string.IsNullOrEmpty(Request[SysModule.FILTER_FORM_ID_NAME]))
            {
                // Enum.IsDefined with a string checks member names, so the FormID filter applies
                // only when the value names a SignFlowForm member; any other value is dropped
                // without notice.
                if (Enum.IsDefined(typeof(SignFlowForm), Request[SysModule.FILTER_FORM_ID_NAME]))
                {
                    d.Add("FormID", Request[SysModule.FILTER_FORM_ID_NAME]);
                }
            }
            #endregion
            if (!string.IsNullOrEmpty(Request[SysModule.FILTER_FORM_NUMBER_NAME]))
                d.Add("FormNumber", HttpUtility.UrlDecode(Request[SysModule.FILTER_FORM_NUMBER_NAME].Trim()));
            if (!string.IsNullOrEmpty(Request[SysModule.FILTER_WORK_USER_NAME_NAME]))
                d.Add("WorkUserName", HttpUtility.UrlDecode(Request[SysModule.FILTER_WORK_USER_NAME_NAME]));
            if (!string.IsNullOrEmpty(Request[SysModule.FILTER_DESCRIPT_NAME]))
                d.Add("Descript", HttpUtility.UrlDecode(Request[SysModule.FILTER_DESCRIPT_NAME]));

            DataTable dt = LoadListData(pager.BeginRowID, pager.EndRowID, out TotalRowCount,payCode, d);
            GridCtrl.SetDataSourceAndBind(ref grid, dt);

            if (TotalRowCount > 0)
            {
                pager.RecordCount = TotalRowCount;
            }
            else
            {
                // An empty page beyond the first reloads the current request with the page index
                // reset to 1.
                if (pager.CurrentPageIndex > 1)
                {
                    WebParam w = new WebParam();
                    w.UseCurrent();
                    w.Add(pager.PageIndexParameterName, 1);
                    CtrlPage.Go(w);
                }

                pager.Visible = false;
            }
        }
    }
}
