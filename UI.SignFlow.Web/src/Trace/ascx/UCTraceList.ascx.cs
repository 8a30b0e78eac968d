/*
 * Lists sign-flow records one page at a time. LoadList turns the filter parameters in the request
 * into a dictionary of column names and values. LoadListData turns that dictionary into a
 * parameterized query and returns only the rows between the pager's begin and end row ids,
 * together with the total match count. LoadList then binds the grid and gives that count to the
 * pager. When a page past the first comes back empty, it redirects to page 1 instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using TM.Controller;
using TM.ServerControl;
using SELMEREN.SignFlow.DataAccessLayer.ColumnModel;
using SELMEREN.SignFlow.DataAccessLayer.TableModel;
using SignFlow.BusinessLayer.Module;
using Sys.BusinessLayer.Info;

namespace UI.SignFlow.Web.Trace.ascx
{
    public partial class UCTraceList : System.Web.UI.UserControl
    {
        /// <summary>
        /// RowCount comes back 0 when the requested page has no rows, even if earlier pages do have
        /// matches. Filter keys must be the column names tested below, and any other key is
        /// ignored.
        /// </summary>
        private DataTable LoadListData(int BeginRowID, int EndRowID,out int RowCount, Dictionary<string, string> Filter)
        {
            RowCount = 0;

            SQLScript prog = new SQLScript();
            DBParam args = new DBParam();

            prog.SQL = "SELECT";
            // ROW_NUMBER numbers rows from 1, newest start time first, so RowID gives the paging
            // order, and each page is read back in RowID order.
            prog.SQL = "ROW_NUMBER() OVER (ORDER BY CreateDTime DESC) AS RowID";
            prog.SQL = ",FormID";
            prog.SQL = ",FormPK";
            prog.SQL = ",FormNumber AS '請購編號'";
            prog.SQL = ",(SELECT FormName FROM sfwForm WHERE FormID = RM.FormID) AS '表單名稱'";
            prog.SQL = ",WorkUserName AS '承辦人'";
            prog.SQL = ",Descript AS '說明'";
            prog.SQL = ",CreateDTime AS '流程開始時間'";
            prog.SQL = ",ExecUserName AS '決行人員'";
            prog.SQL = ",ExecDate AS '決行日期'";
            prog.SQL = ",(CASE ISNULL(FinishFlag,'0')";
            prog.SQL = "	WHEN '1' THEN '完成流程'";
            prog.SQL = "	WHEN '0' THEN '未完成:' + (SELECT LevelName FROM sfwLevel WHERE FormID = RM.FormID AND LevelID = RM.CurrentLevelID)";
            prog.SQL = "END) AS '目前表單位置'";
            // Puts every filtered row into a temp table first, so the count and the page slice
            // read from the same numbered set.
            prog.SQL = "INTO #TB";
            prog.SQL = "FROM sfwRecMain RM";
            prog.SQL = "WHERE 1=1";
            if(Filter.ContainsKey("FormID"))
            {
                prog.SQL = "AND FormID = @FormID";
                args.Add("@FormID", Filter["FormID"]);
            }
            if (Filter.ContainsKey("FormNumber"))
            {
                prog.SQL = "AND FormNumber LIKE '%' + @FormNumber + '%'";
                args.Add("@FormNumber", Filter["FormNumber"]);
            }
            // The parentheses keep the OR inside one AND term. When both filters are given, a
            // record matches on a partial name or on the exact user number, and all other filters
            // still apply.
            if (Filter.ContainsKey("WorkUserName"))
            {
                prog.SQL = "AND ( WorkUserName LIKE '%' + @WorkUserName + '%'";
                args.Add("@WorkUserName", Filter["WorkUserName"]);
                if (Filter.ContainsKey("WorkUserNo"))
                {
                    prog.SQL = "OR WorkUserNo = @WorkUserNo";
                    args.Add("@WorkUserNo", Filter["WorkUserNo"]);
                }
                prog.SQL = ")";
            }
            else
            {
                if (Filter.ContainsKey("WorkUserNo"))
                {
                    prog.SQL = "AND WorkUserNo = @WorkUserNo";
                    args.Add("@WorkUserNo", Filter["WorkUserNo"]);
                }
            }
            if (Filter.ContainsKey("Descript"))
            {
                prog.SQL = "AND Descript LIKE '%' + @Descript + '%'";
                args.Add("@Descript", Filter["Descript"]);
            }
            // A null FinishFlag counts as '0', the same as in the select list, so unfinished
            // records with no flag still match "0".
            if(Filter.ContainsKey("FinishFlag"))
            {
                prog.SQL = "AND ISNULL(FinishFlag,'0') = @FinishFlag";
                args.Add("@FinishFlag", Filter["FinishFlag"]);
            }
            prog.SQL = "ORDER BY 流程開始時間 DESC";
            // Each returned row carries the full match count. For example, with 35 matches,
            // BeginRowID 11 and EndRowID 20 return rows 11 to 20, each with RowCount 35.
            prog.SQL = "SELECT (SELECT COUNT(*) FROM #TB) AS [RowCount], *";
            prog.SQL = "FROM #TB WHERE RowID BETWEEN @BeginRowID AND @EndRowID ORDER BY RowID";
            args.Add("@BeginRowID", BeginRowID);
            args.Add("@EndRowID", EndRowID);
            DataTable tbl = CtrlDB.ExecQuery(prog,args);
            if (tbl.Rows.Count > 0)
                int.TryParse(tbl.Rows[0]["RowCount"].ToString(), out RowCount);
            return tbl;
        }

        public void LoadList()
        {
            int RecordCountFromData;                            //讀取到的行數

            Dictionary<string, string> filter = new Dictionary<string, string>();
            if (!String.IsNullOrEmpty(Request[SysModule.FILTER_FORM_ID_NAME]))
            {
                // Uses the form id only when it is a defined SignFlowForm name, a case-sensitive
                // string match. Any other value is dropped, and the list then shows all forms.
                if (Enum.IsDefined(typeof(SignFlowForm), Request[SysModule.FILTER_FORM_ID_NAME]))
                {
                    filter.Add("FormID", Request[SysModule.FILTER_FORM_ID_NAME]);
                }
            }
            if (!String.IsNullOrEmpty(Request[SysModule.FILTER_FORM_NUMBER_NAME]))
                filter.Add("FormNumber",HttpUtility.UrlDecode( Request[SysModule.FILTER_FORM_NUMBER_NAME].Trim()));
            if (!String.IsNullOrEmpty(Request[SysModule.FILTER_WORK_USER_NAME_NAME]))
                filter.Add("WorkUserName", HttpUtility.UrlDecode(Request[SysModule.FILTER_WORK_USER_NAME_NAME]));
            if (!String.IsNullOrEmpty(Request[SysModule.FILTER_DESCRIPT_NAME]))
                filter.Add("Descript", HttpUtility.UrlDecode(Request[SysModule.FILTER_DESCRIPT_NAME]));
            // The "mine" filter uses the logged-in user's number from the session, not a value
            // taken from the query.
            if (Request[SysModule.FILTER_I_AM_APPLICANT_NAME] == "1")
            {
                filter.Add("WorkUserNo", SysSessions.default_UserSysNo.ToString());
            }
            if (!String.IsNullOrEmpty(Request[SysModule.FILTER_FINISH_FLAG_NAME]))
                filter.Add("FinishFlag", Request[SysModule.FILTER_FINISH_FLAG_NAME]);



            DataTable tbl = LoadListData(
                pager.BeginRowID,                               //查詢起始行號 
                pager.EndRowID,                                 //查詢結束行號                                                          
                out RecordCountFromData,                        //讀出的RowCount
                filter);

            CtrlWebControl.GridCtrl.SetDataSourceAndBind(ref grid, tbl);

            if (RecordCountFromData > 0)    //有讀到資料
            {
                pager.RecordCount = RecordCountFromData; //設定筆數，讓分頁區塊決定是否顯示
            }
            else
            {
                //無讀取到任何資料時
                //頁數大於1時回到首頁
                if (pager.CurrentPageIndex > 1)
                {
                    // Keeps the current query parameters and only resets the page index to 1. This
                    // stops a narrowed filter from leaving the user on an empty page past the end.
                    WebParam wp = new WebParam();
                    wp.UseCurrent();
                    wp.Add(pager.PageIndexParameterName, 1);
                    CtrlPage.Go(wp);
                }
                //隱藏紀錄區塊
                pager.Visible = false;
            }
        }
    }
}
