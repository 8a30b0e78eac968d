/*
 * Loads the signing history of one form record into the grid: each logged sign action from
 * sfwRecDtlLog, joined to its level in sfwLevel, in order of time.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using TM.Controller;

namespace UI.SignFlow.Web.LogPrint.ascx
{
    public partial class UCLogListDetail : UserControl
    {
        /// <summary>
        /// Rows are kept only where the log matches both FormID and FormPK, so each row is one
        /// logged action. 簽核人員 appends a &lt;br /&gt; and the names from
        /// fn_GetSignFlowLevelPassUserNames when the level caption, or the level name if there is
        /// no caption, contains 主管 or 主持人.
        /// </summary>
        public void LoadList(string FormID, string FormPK)
        {
            SQLScript nDB = new SQLScript();
            DBParam nParam = new DBParam();

            nDB.SQL = "SELECT";
            nDB.SQL = "ISNULL(L.SignRoleCaption, L.LevelName)";
            nDB.SQL = "	+ (CASE WHEN (SELECT COUNT(*)";
            nDB.SQL = "			FROM sfwLevel ";
            nDB.SQL = "			WHERE ISNULL(L.SignRoleCaption, L.LevelName) LIKE '%主管%' ";
            nDB.SQL = "			OR ISNULL(L.SignRoleCaption, L.LevelName) LIKE '%主持人%') > 0";
            nDB.SQL = "		THEN '<br />' + dbo.fn_GetSignFlowLevelPassUserNames(L.FormID,L.LevelID,RD.FormPK)";
            nDB.SQL = "		ELSE '' END)";
            nDB.SQL = "	AS '簽核人員'";
            nDB.SQL = ",RD.PassUserName AS '實際簽核者'";
            nDB.SQL = ",RD.DispBtnText AS '審核結果'";
            nDB.SQL = ",RD.PassMemo AS '簽核意見'";
            nDB.SQL = ",RD.CreateDTime AS '簽核日期時間'";
            nDB.SQL = "FROM sfwRecDtlLog RD RIGHT JOIN sfwLevel L";
            nDB.SQL = "ON RD.FormID = L.FormID";
            nDB.SQL = "AND RD.LevelID = L.LevelID";
            nDB.SQL = "WHERE RD.FormID = @FormID";
            nDB.SQL = "AND RD.FormPK = @FormPK";
            nDB.SQL = "ORDER BY RD.CreateDTime ASC";

            nParam.Add("@FormID", FormID);
            nParam.Add("@FormPK", FormPK);

            System.Data.DataTable dt = CtrlDB.ExecQuery(nDB, nParam);

            TM.Controller.CtrlWebControl.GridCtrl.SetDataSourceAndBind(ref grid, dt);
        }
    }
}
