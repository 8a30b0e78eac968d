/*
 * Exports the sign history of one form instance as an Excel file. Page_Load reads FID and PK from
 * the request and loads the main record to get its form number. It then queries the log rows with
 * their level names in creation order, fills three added display columns on each row and hands the
 * table to ExcelHelper.
 */
namespace UI.SignFlow.Web.LogPrint
{
    using System;
    using System.Data;
    using System.Security;
    using System.Data.SqlClient;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using System.Web.UI.HtmlControls;
    using TM.Controller;
    using TM.ServerControl;
    using global::SignFlow.BusinessLayer.Module;
    using SELMEREN.SignFlow.DataAccessLayer.ColumnModel;
    using SELMEREN.SignFlow.DataAccessLayer.TableModel;


    /// <summary>
    /// 列印簽核記錄
    /// </summary>
    public class Print : System.Web.UI.Page
    {
        protected HtmlForm form1;

        protected void Page_Load(object sender, EventArgs e)
        {
            string FormID = Request["FID"];
            string FormPK = Request["PK"];

            DataTable dt = SysTable.sfwRecMain.GetDataRow(FormID, FormPK);
            // Throws when no main record exists for the given FID and PK.
            DataRow dataRow = dt.Rows[0];

            //取得簽核記錄
            SQLScript sql = new SQLScript();
            DBParam param = new DBParam();
            sql.SQL = "SELECT";
            sql.SQL = "       (SELECT FormName FROM sfwForm WHERE FormID = RD.FormID) AS '表單名稱'";
            // SignRoleCaption is shown when set; a NULL falls back to the level's name.
            sql.SQL = "        , ISNULL(SignRoleCaption, L.LevelName) AS '簽核人員'";
            sql.SQL = "        , RD.PassUserName AS '實際簽核者'";
            sql.SQL = "        , RD.DispBtnText AS '審核結果'";
            sql.SQL = "        , RD.PassMemo AS '簽核意見'";
            sql.SQL = "        , CONVERT(DATETIME,RD.CreateDTime,111) AS 'CreateDTime'";
            sql.SQL = "        , RD.LoginUserName AS '建立人員'";
            sql.SQL = "    FROM sfwRecDtlLog RD ";
            sql.SQL = "             Right Join sfwLevel L ON RD.FormID = L.FormID AND RD.LevelID = L.LevelID";
            // Because this filters on RD columns, levels with no log row are dropped despite the
            // right join, so only logged steps appear.
            sql.SQL = "WHERE RD.FormID = @FormID";
            sql.SQL = "AND RD.FormPK = @FormPK";
            sql.SQL = "ORDER BY RD.CreateDTime ASC";
            param.Add("@FormID", FormID);
            param.Add("@FormPK", FormPK);
            DataTable dtList = CtrlDB.ExecQuery(sql, param);
            dtList.Columns.Add(new DataColumn("客戶名稱"));
            dtList.Columns.Add(new DataColumn("請購編號"));
            dtList.Columns.Add(new DataColumn("簽核日期時間"));

            string applyNo = CtrlDataRow.GetVal(ref dataRow, sfwRecMain.FormNumber);
            foreach (DataRow dr in dtList.Rows)
            {
                dr["客戶名稱"] = Sys.BusinessLayer.Info.SysPublic.CompanyName;
                // Joins the short date for the server culture, " -- ", and a 24-hour time such as
                // 14:05:09.
                dr["簽核日期時間"] = DateTime.Parse(dr["CreateDTime"].ToString()).ToShortDateString()
                    + " -- " + DateTime.Parse(dr["CreateDTime"].ToString()).ToString("HH:mm:ss");
                // Every row carries the same form number taken from the main record.
                dr["請購編號"] = applyNo;
            }
           

            ExcelHelper.ShowExcelObj.ShowExcel(dtList, "SignLog.xls", null, true, null, true, null, 1, 0, "1", null,null,null);




        }
    }
}
