/*
 * Lists every level defined for a form, together with the sign result for one record of it, so
 * levels not yet reached still appear in the grid.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using TM.Controller;

namespace UI.SignFlow.Web.iSignForm.ascx
{
    public partial class UCSignRec : System.Web.UI.UserControl
    {
        /// <summary>
        /// Starting from sfwLevel and left-joining only the sfwRecDtl rows for FormPK gives at
        /// least one row per level of FormID, plus one extra row for each further matching detail.
        /// Where ActID is null, as for a level with no detail, the result reads 未審 and the signer,
        /// memo and time are null. The name suffix after &lt;br /&gt; follows the same 主管 or 主持人
        /// rule as the log detail list.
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
            nDB.SQL = ",(CASE WHEN ActID IS NULL THEN '未審' ELSE RD.DispBtnText END) AS '審核結果'";
            nDB.SQL = ",RD.PassMemo AS '簽核意見'";
            nDB.SQL = ",RD.CreateDTime AS '簽核日期時間'";
            nDB.SQL = ",L.LevelID AS '關卡編號'";
            nDB.SQL = "FROM sfwLevel L LEFT JOIN (";
            nDB.SQL = "	SELECT *";
            nDB.SQL = "	FROM sfwRecDtl RD1";
            nDB.SQL = "	WHERE RD1.FormPK = @FormPK";
            nDB.SQL = "	) RD";
            nDB.SQL = "ON L.FormID = RD.FormID";
            nDB.SQL = "AND L.LevelID = RD.LevelID";
            nDB.SQL = "WHERE L.FormID = @FormID";

            nParam.Add("@FormID", FormID);
            nParam.Add("@FormPK", FormPK);

            System.Data.DataTable dt = CtrlDB.ExecQuery(nDB,nParam);

            TM.Controller.CtrlWebControl.GridCtrl.SetDataSourceAndBind(ref grid, dt);
        }

    }
}
