/*
 * Shows a paged list of sign-flow cases from sfwRecMain, with the level each form currently sits
 * at. LoadList turns request values into a filter dictionary and passes it, with the pager's row
 * window, to LoadListData. LoadListData runs one SQL batch and reports the total count through its
 * out parameter. When nothing comes back, the control either sends the browser to page 1 or hides
 * the pager.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using TM.Controller;
using SignFlow.BusinessLayer.Module;

namespace UI.SignFlow.Web.LogPrint.ascx
{
    public partial class UCLogList : System.Web.UI.UserControl
    {
        /// <summary>
        /// ROW_NUMBER numbers every matching row, newest first, into #TB; only RowIDs inside the
        /// window come back, each with the full count as RowCount. Only the keys FormID, FormNumber
        /// and WorkUserNo in Filter add conditions, and RowCount stays 0 when the window is empty.
        /// </summary>
        private System.Data.DataTable LoadListData(int BeginRowID, int EndRowID, out int RowCount, Dictionary<string, string> Filter)
        {
            RowCount = 0;

            SQLScript nDB = new SQLScript();
            DBParam nParam = new DBParam();


            nDB.SQL = "SELECT";
            nDB.SQL = "ROW_NUMBER() OVER (ORDER BY CreateDTime DESC) AS RowID";
            nDB.SQL = ",FormID";
            nDB.SQL = ",FormPK";
            nDB.SQL = ",RM.CurrentLevelID AS LevelID";
            nDB.SQL = ",FormNumber AS '請購編號'";
            nDB.SQL = ",(SELECT FormName FROM sfwForm WHERE FormID = RM.FormID) AS '表單名稱'";
            nDB.SQL = ",WorkUserName AS '承辦人'";
            nDB.SQL = ",Descript AS '說明'";
            nDB.SQL = ",CreateDTime AS '流程開始時間'";
            // A finished flag of 1 shows 完成流程; a flag of 0 or null shows 未完成: followed by the
            // form's current level name; any other flag gives null.
            nDB.SQL = ",(CASE ISNULL(FinishFlag,'0')";
            nDB.SQL = "	WHEN '1' THEN '完成流程'";
            nDB.SQL = "	WHEN '0' THEN '未完成:' + (SELECT LevelName FROM sfwLevel WHERE FormID = RM.FormID AND LevelID = RM.CurrentLevelID)";
            nDB.SQL = "END) AS '目前表單位置'";
            nDB.SQL = "INTO #TB";
            nDB.SQL = "FROM sfwRecMain RM";
            nDB.SQL = "WHERE 1=1";
            if (Filter.ContainsKey("FormID"))
            {
                nDB.SQL = "AND FormID = @FormID";
                nParam.Add("@FormID", Filter["FormID"]);
            }
            if (Filter.ContainsKey("FormNumber"))
            {
                nDB.SQL = "AND FormNumber LIKE '%' + @FormNumber + '%'";
                nParam.Add("@FormNumber", Filter["FormNumber"]);
            }
            if (Filter.ContainsKey("WorkUserNo"))
            {
                nDB.SQL = "AND WorkUserNo = @WorkUserNo";
                nParam.Add("@WorkUserNo", Filter["WorkUserNo"]);
            }
            nDB.SQL = "ORDER BY 流程開始時間 DESC";
            // RowCount is bracketed because ROWCOUNT is a reserved word in T-SQL.
            nDB.SQL = "SELECT (SELECT COUNT(*) FROM #TB) AS [RowCount], *";
            nDB.SQL = "FROM #TB WHERE RowID BETWEEN @BeginRowID AND @EndRowID ORDER BY RowID";

            nParam.Add("@BeginRowID", BeginRowID);
            nParam.Add("@EndRowID", EndRowID);

            System.Data.DataTable dt = CtrlDB.ExecQuery(nDB, nParam);
            if (dt.Rows.Count > 0) Int32.TryParse(dt.Rows[0]["RowCount"].ToString(), out RowCount);
            return dt;
        }
        /// <summary>
        /// The form ID filter is kept only when it exactly names a SignFlowForm member. The form
        /// number is URL-decoded and trimmed. The signed-in user's number is added only when the
        /// applicant flag equals 1.
        /// </summary>
        public void LoadList()
        {
            int RecordCount;
            Dictionary<string, string> Filter=new Dictionary<string,string>();
            if (!string.IsNullOrEmpty(Request[global::SignFlow.BusinessLayer.Module.SysModule.FILTER_FORM_ID_NAME]))
            {
                if(Enum.IsDefined(typeof(SignFlowForm), Request[global::SignFlow.BusinessLayer.Module.SysModule.FILTER_FORM_ID_NAME]))
                {
                    Filter.Add("FormID", Request[global::SignFlow.BusinessLayer.Module.SysModule.FILTER_FORM_ID_NAME]);
                }
            }
            if (!string.IsNullOrEmpty(Request[global::SignFlow.BusinessLayer.Module.SysModule.FILTER_FORM_NUMBER_NAME]))
            {
                Filter.Add("FormNumber", HttpUtility.UrlDecode(Request[global::SignFlow.BusinessLayer.Module.SysModule.FILTER_FORM_NUMBER_NAME].Trim()));
            }
            if (Request[global::SignFlow.BusinessLayer.Module.SysModule.FILTER_I_AM_APPLICANT_NAME] == "1")
            {
                Filter.Add("WorkUserNo", Sys.BusinessLayer.Info.SysSessions.default_UserSysNo.ToString());
            }
            System.Data.DataTable dt = this.LoadListData(pager.BeginRowID, pager.EndRowID, out RecordCount, Filter);
            TM.Controller.CtrlWebControl.GridCtrl.SetDataSourceAndBind(ref grid, dt);
            // With no records, any page past the first redirects to the same URL with page index
            // 1, so a narrowing filter does not leave the user on an empty page; on page 1 the
            // pager is simply hidden.
            if (RecordCount > 0)
            {
                pager.RecordCount = RecordCount;
            }
            else
            {
                if (pager.CurrentPageIndex > 1)
                {
                    WebParam mP = new WebParam();
                    mP.UseCurrent();
                    mP.Add(pager.PageIndexParameterName, 1);
                    CtrlPage.Go(mP);
                }
                pager.Visible = false;
            }
        }
    }
}
