/*
 * For one form instance, lists every approval level defined for the form with its signer, status,
 * time, actual signer, result, memo and dispatch state. LoadList builds a parameterised query over
 * sfwLevel and sfwRecDtl and binds the resulting table to grid, whose column headers come from the
 * query's aliases.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using TM.Controller;
using SignFlow.BusinessLayer.Module;

namespace UI.SignFlow.Web.Action.ascx
{
    public class UCLevelProgressList : System.Web.UI.UserControl
    {
        protected Panel progress;
        protected GridView grid;

        /// <summary>
        /// 動態載入已通過審核關卡清單
        /// </summary>
        /// <param name="FormID"></param>
        /// <param name="FormPK"></param>
        public void LoadList(string FormID, string FormPK)
        {
            SQLScript cSQL = new SQLScript();

            // 取得關卡派送情形
            cSQL.SQL = "SELECT";
            // Shows the level's role caption, or its name when the caption is null. If that text
            // contains 主管 or 主持人, a line break and the names from
            // dbo.fn_GetSignFlowLevelPassUserNames are appended.
            cSQL.SQL = "ISNULL(L.SignRoleCaption, L.LevelName)";
            cSQL.SQL = "\t+ (CASE WHEN (SELECT COUNT(*)";
            cSQL.SQL = "\t\t\tFROM sfwLevel ";
            cSQL.SQL = "\t\t\tWHERE ISNULL(L.SignRoleCaption, L.LevelName) LIKE '%主管%' ";
            cSQL.SQL = "\t\t\tOR ISNULL(L.SignRoleCaption, L.LevelName) LIKE '%主持人%') > 0";
            cSQL.SQL = "\t\tTHEN '<br />' + dbo.fn_GetSignFlowLevelPassUserNames(L.FormID,L.LevelID,RD.FormPK)";
            cSQL.SQL = "\t\tELSE '' END)";
            cSQL.SQL = "\tAS '簽核人員'";
            cSQL.SQL = ",(CASE WHEN PassFlag = '1' THEN '已完成'";
            cSQL.SQL = "\tELSE '尚未執行'";
            cSQL.SQL = "\tEND) AS '狀態'";
            cSQL.SQL = ",RD.CreateDTime AS '簽核日期時間'";
            cSQL.SQL = ",RD.PassUserName AS '實際簽核者'";
            cSQL.SQL = ",RD.DispBtnText AS '審核結果'";
            cSQL.SQL = ",RD.PassMemo AS '簽核意見'";
            cSQL.SQL = ",L.LevelID AS '關卡編號'";
            // A level is dispatched when an unfinished instance's current level is beyond it, or a
            // finished instance's current level is at or beyond it. With an unfinished current
            // level of 3, level 2 reads 已派送 and level 3 reads 未派送.
            cSQL.SQL = ",(CASE WHEN (SELECT CurrentLevelID FROM sfwRecMain WHERE FormID = L.FormID AND FormPK = RD.FormPK AND ISNULL(FinishFlag,'0')='0') > L.LevelID THEN '已派送'";
            cSQL.SQL = "\tWHEN (SELECT CurrentLevelID FROM sfwRecMain WHERE FormID = L.FormID AND FormPK = RD.FormPK AND  ISNULL(FinishFlag,'0')='1') >= L.LevelID THEN '已派送'";
            cSQL.SQL = "\tELSE '未派送'";
            cSQL.SQL = "\tEND) AS '派送狀態'";
            // The left join keeps levels that have no record for this FormPK. Their null PassFlag
            // gives 尚未执行, and their null RD.FormPK makes both dispatch subqueries find nothing,
            // which gives 未派送.
            cSQL.SQL = "FROM sfwLevel L LEFT JOIN (";
            cSQL.SQL = "\tSELECT *";
            cSQL.SQL = "\tFROM sfwRecDtl RD1";
            cSQL.SQL = "\tWHERE RD1.FormPK = @FormPK";
            cSQL.SQL = "\t) RD";
            cSQL.SQL = "ON L.FormID = RD.FormID";
            cSQL.SQL = "AND L.LevelID = RD.LevelID";
            cSQL.SQL = "WHERE L.FormID = @FormID";
            DBParam dbParam = new DBParam();
            dbParam.Add("@FormID", FormID);
            dbParam.Add("@FormPK", FormPK);
            DataTable dt = CtrlDB.ExecQuery(cSQL, dbParam);
            CtrlWebControl.GridCtrl.SetDataSourceAndBind(ref this.grid, dt);



        }
    }
}
