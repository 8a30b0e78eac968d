/*
 * Lists, one page at a time, the form records that have a detail row at a level where the given
 * payCode is a pass or decide user. LoadList turns the request's filter parameters into a
 * dictionary. LoadListData builds one SQL batch that numbers the matching records into a temp
 * table and returns one page of it, with the total count on every row. The result is bound to grid
 * and the count goes to pager. When a page past the first comes back empty, the control sends the
 * request back to page 1.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls.WebParts;
using TM.ServerControl;
using System.Security.Principal;
using SignFlow.BusinessLayer.Module;
using TM.Controller;

namespace UI.SignFlow.Web.Done.ascx
{
    /// <summary>
    /// 已辦事項清單的使用者控制項
    /// </summary>
    public partial class UCDoneList : System.Web.UI.UserControl
    {
        /// <summary>
        /// Returns the rows numbered BeginRowID through EndRowID inclusive (from BETWEEN) and sets
        /// RowCount to the size of the whole filtered set, or leaves it 0 when the page has no
        /// rows.
        /// </summary>
        private DataTable LoadListData(int BeginRowID, int EndRowID, out int RowCount, string payCode, 
            Dictionary<string, string> Filter)
        {
            RowCount = 0;
            SQLScript sql = new SQLScript();
            DBParam p = new DBParam();
            sql.SQL = "SELECT";
            // IDENTITY inside SELECT INTO numbers the rows of #TB from 1, giving the RowID used
            // for paging at the end of the batch.
            sql.SQL = "IDENTITY(INT,1,1) AS RowID";
            sql.SQL = ",*";
            sql.SQL = "INTO #TB";
            sql.SQL = "FROM (";
            sql.SQL = "	SELECT";
            sql.SQL = "	RM.FormID";
            sql.SQL = "	,RM.FormPK AS FormPK";
            sql.SQL = "	,(SELECT FormName FROM sfwForm T WHERE T.FormID = RM.FormID) AS '表單類型名稱'";
            sql.SQL = "	,WorkUserName AS '承辦人'";
            sql.SQL = "	,CreateDTime AS '承辦時間'";
            sql.SQL = "	,FormNumber AS '請購編號'";
            sql.SQL = "	,Descript AS '說明'";
            sql.SQL = "	,ExecDate AS 決行日";
            // A null FinishFlag counts as '0', so unfinished records show the name of their
            // current level from sfwLevel and finished ones show a fixed text.
            sql.SQL = "	,(CASE ISNULL(FinishFlag,'0')";
            sql.SQL = "		WHEN '1' THEN '完成流程'";
            sql.SQL = "		WHEN '0' THEN (SELECT LevelName FROM sfwLevel WHERE FormID = RM.FormID AND LevelID = RM.CurrentLevelID)";
            sql.SQL = "	END) AS '目前表單位置'";
            sql.SQL = "	--RM.*";
            // A record with several matching detail rows appears once per row here; the GROUP BY
            // further down collapses them to one row per record.
            sql.SQL = "	FROM sfwRecMain RM JOIN (";
            sql.SQL = "		SELECT";
            sql.SQL = "		RD.FormID";
            sql.SQL = "		,RD.FormPK";
            sql.SQL = "		FROM sfwRecDtl RD";
            // Keeps detail rows whose level lists the payCode among its pass users, dynamic pass
            // users or decide users; with the LEFT JOINs a match in any one of the three tables
            // qualifies.
            sql.SQL = "		WHERE RD.LevelID IN(";
            sql.SQL = "				SELECT L.LevelID";
            sql.SQL = "				FROM sfwLevel L LEFT JOIN sfwLevelPassUsers LPU";
            sql.SQL = "					ON L.FormID = LPU.FormID";
            sql.SQL = "					AND L.LevelID = LPU.LevelID";
            sql.SQL = "				LEFT JOIN sfwLevelPassUsersDync LPUD";
            sql.SQL = "					ON L.FormID = LPUD.FormID";
            sql.SQL = "					AND L.LevelID = LPUD.LevelID";
            sql.SQL = "				LEFT JOIN sfwLevelDecideUsers LDU";
            sql.SQL = "					ON L.FormID = LDU.FormID";
            sql.SQL = "					AND L.LevelID = LDU.LevelID";
            sql.SQL = "				WHERE L.FormID = RD.FormID";
            sql.SQL = "				AND (LPU.payCode = @payCode OR LPUD.payCode = @payCode OR LDU.payCode = @payCode)";
            sql.SQL = "		)";
            sql.SQL = "	) RD";
            sql.SQL = "		ON RM.FormID = RD.FormID";
            sql.SQL = "		AND RM.FormPK = RD.FormPK"; 
            sql.SQL = ")TB";
            // The statement is built up through successive sql.SQL assignments; WHERE 1=1 lets
            // every optional filter below start with AND.
            sql.SQL = "WHERE 1=1";
            if(Filter.ContainsKey("FormID"))
            {
                sql.SQL = "AND FormID = @FormID";
                p.Add("@FormID", Filter["FormID"]);
            }
            if(Filter.ContainsKey("FormNumber"))
            {
                // Substring match anywhere in the form number, with the value passed as a
                // parameter rather than spliced into the SQL text.
                sql.SQL = "AND 請購編號 LIKE '%' + @FormNumber + '%'";
                p.Add("@FormNumber", Filter["FormNumber"]);
            }
            if(Filter.ContainsKey("WorkUserName"))
            {
                // The parenthesis opened here is closed by the next assignment.
                sql.SQL = "AND ( 承辦人 LIKE '%' + @WorkUserName + '%'"; p.Add("@WorkUserName", Filter["WorkUserName"]);
                sql.SQL = ")";
            }
            if(Filter.ContainsKey("Descript"))
            {
                sql.SQL = "AND 說明 LIKE '%' + @Descript + '%'"; p.Add("@Descript", Filter["Descript"]);
            }
            // Every column of the derived table is listed, as SELECT * with GROUP BY requires, and
            // the grouping removes the duplicates produced by the detail join.
            sql.SQL = "GROUP BY FormID, FormPK, 表單類型名稱, 承辦人, 承辦時間, 請購編號, 說明, 目前表單位置,決行日";
            // The total is repeated on each returned row: with 37 rows in #TB and a range of 11 to
            // 20, ten rows come back, each with RowCount 37.
            sql.SQL = "SELECT (SELECT COUNT(*) FROM #TB) AS [RowCount], *";
            sql.SQL = "FROM #TB WHERE RowID BETWEEN @BeginRowID AND @EndRowID";
            p.Add("@BeginRowID", BeginRowID);
            p.Add("@EndRowID", EndRowID);
            p.Add("@payCode", payCode);
            //建立清單
            DataTable dt = CtrlDB.ExecQuery(sql, p);
            // Only the first row is read for the count; an empty page leaves RowCount at 0 even if
            // #TB holds rows.
            if (dt.Rows.Count > 0) Int32.TryParse(dt.Rows[0]["RowCount"].ToString(), out RowCount);
            return dt;
        }
        /// <summary>
        /// 依 Filter 載入清單
        /// </summary>
        public void LoadList(string payCode)
        {
            int RowCount;
            //建立要查詢的篩選條件
            Dictionary<string, string> Filter = new Dictionary<string, string>();
            if (!String.IsNullOrEmpty(Request[SysModule.FILTER_FORM_ID_NAME]))
            {
                // Enum.IsDefined with a string checks for a SignFlowForm member name, so an
                // unrecognised FormID in the request is dropped rather than filtering to nothing.
                if (Enum.IsDefined(typeof(SignFlowForm), Request[SysModule.FILTER_FORM_ID_NAME]))
                {
                    Filter.Add("FormID", Request[SysModule.FILTER_FORM_ID_NAME]);
                }
            }
            // Only the form number is trimmed; the other filter values are used as received after
            // decoding.
            if (!String.IsNullOrEmpty(Request[SysModule.FILTER_FORM_NUMBER_NAME])) Filter.Add("FormNumber", HttpUtility.UrlDecode(Request[SysModule.FILTER_FORM_NUMBER_NAME].Trim()));
            if (!String.IsNullOrEmpty(Request[SysModule.FILTER_WORK_USER_NAME_NAME])) Filter.Add("WorkUserName", HttpUtility.UrlDecode(Request[SysModule.FILTER_WORK_USER_NAME_NAME]));
            if (!String.IsNullOrEmpty(Request[SysModule.FILTER_DESCRIPT_NAME])) Filter.Add("Descript", HttpUtility.UrlDecode(Request[SysModule.FILTER_DESCRIPT_NAME]));
            //建立清單
            DataTable dt = LoadListData(pager.BeginRowID, pager.EndRowID, out RowCount, payCode, Filter);
            CtrlWebControl.GridCtrl.SetDataSourceAndBind(ref grid, dt);
            if (RowCount > 0)
            {
                pager.RecordCount = RowCount;
            }
            else
            {
                // An empty result on a later page means the requested page can lie past the end,
                // e.g. rows 21 to 30 when only 12 match; the request is reissued with the current
                // parameters and page index 1.
                if (pager.CurrentPageIndex > 1)
                {
                    WebParam wp = new WebParam();
                    wp.UseCurrent();
                    wp.Add(pager.PageIndexParameterName, 1);
                    CtrlPage.Go(wp);
                }
                // Hidden whenever nothing came back, including on the first page where no redirect
                // happens.
                pager.Visible = false;
            }
        }
    }
}
