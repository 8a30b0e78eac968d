/*
 * Lists payable forms for one pay code and sends a chosen row to a payment page. LoadList filters
 * sfwPayable by pay visa records and by the forms tied to the pay code, applies optional request
 * filters, numbers the result into pages and binds the requested page to grid. grid_RowCommand
 * rebuilds the bound data through CT, reads the clicked row by index and turns its keys into query
 * parameters for the navigation.
 */
using System;
using System.Data;
using System.Security;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Transactions;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Reflection;

using TM.Controller;
using TM.ServerControl;

using BL.Message.BIZ;

using SELMEREN.SignFlow.DataAccessLayer;
using SELMEREN.SignFlow.DataAccessLayer.ColumnModel;
using SELMEREN.SignFlow.DataAccessLayer.TableModel;
using Sys.BusinessLayer.Info;
using SignFlow.BusinessLayer.Module;

namespace UI.SignFlow.Web.Form.Payable.ascx
{
    public class UCDisPayableList : System.Web.UI.UserControl
    {
        protected MessagePanel MessagePanel1;
        protected GridView grid;
        protected PagerStyle1 pager;
        protected HiddenField use;
        protected HiddenField payurl;

        #region ComparisonTable
        /// <summary>
        /// Built anew on every get, with the same column-to-key map as the expense list.
        /// GridCtrl.ToTable uses it to rebuild the bound rows in grid order.
        /// </summary>
        protected ComparisonTable CT
        {
            get
            {
                ComparisonTable CT = new ComparisonTable();
                CT.Add("CaseID"  , "CID", DataType.Integer);
                CT.Add("FormID"  , "FID", DataType.String);
                CT.Add("FormPK"  , "K"  , DataType.String);
                CT.Add("請購編號", "Num", DataType.String);
                CT.Add("說明"    , "Descript", DataType.String);
                return CT;
            }
        }
        #endregion
      
        protected void grid_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            // Each command, whatever its name, reads the clicked row and navigates. Row index and
            // rebuilt table must hold the same page.
            GridViewRow GVR = (GridViewRow)((Button)e.CommandSource).NamingContainer;
            DataTable GVDataSource = CtrlWebControl.GridCtrl.ToTable(ref grid, CT);
            DataRow TagetRow = GVDataSource.Rows[GVR.RowIndex];
            int CaseID = int.Parse(CtrlDataRow.GetVal(ref TagetRow, "CaseID"));
            string FormID = CtrlDataRow.GetVal(ref TagetRow, "FormID");
            string FormPK = CtrlDataRow.GetVal(ref TagetRow, "FormPK");
            string FormNumber = CtrlDataRow.GetVal(ref TagetRow, "請購編號");
            string FormT = "";
            // FormT is the part of FormID before the first underscore: "AB_12" gives "AB", and a
            // FormID with no underscore gives an empty string.
            if (FormID.IndexOf('_') != -1)
                FormT = FormID.Substring(0, FormID.IndexOf('_'));
            WebParam Params = new WebParam(true);
            Params.Add("CID", CaseID);
            Params.Add("FID", FormID);
            Params.Add("PK", FormPK);
            //----新增部份，因為該畫面要在同一份 cs 有不一樣角色的表單抬頭編號----
            Params.Add("FN", FormNumber);
            Params.Add("acmWordNum", FormNumber);
            //------------------------------------------------------------
            Params.Add("FT", FormT);

            // Pay sends flow=MixPay with type=R and Modify sends type=S. Any other command name
            // adds neither flow nor type before navigating.
            if (e.CommandName == "Pay")
            {
                Params.Add("flow", "MixPay");
                Params.Add("type", "R");
            }

            if (e.CommandName == "Modify")
            {
                Params.Add("flow", "MixPay");
                Params.Add("type", "S");
            }
            //---------------------------------------------
            if (use.Value == "1")
            {
                CtrlPage.Go(CtrlPage.GetHttpRootPath() + payurl.Value, Params);
            }
            else
            {
                CtrlPage.Go(SysModule.SignFlowAbsoluteUri + "Payment.aspx", Params);
            }
        }
        
        //將 Load 動作單獨執行
        //----------------------------------------------
        public void LoadList(string payCode)
        {
            // The page range works as in the expense list. #TB is numbered after the filters and
            // sort below, and each returned row carries the total count of #TB.
            int BeginRowID = pager.BeginRowID;
            int EndRowID   = pager.EndRowID;

            //依 BeginRowID 與 EndRowID 取資料
            SQLScript sqlStr = new SQLScript();
            DBParam paramStr = new DBParam();

            //"記錄數"改為最後一筆的 RowID "總筆數"
            sqlStr.SQL = "SELECT";
            sqlStr.SQL  = "IDENTITY(INT,1,1) AS RowID";
            sqlStr.SQL  = ",*";
            sqlStr.SQL  = "INTO #TB";
            sqlStr.SQL  = "FROM (SELECT";
            sqlStr.SQL  = "\tP.CaseID";
            sqlStr.SQL  = "\t,P.FormID";
            sqlStr.SQL  = "\t,P.FormPK";
            sqlStr.SQL  = "\t,(SELECT FormName FROM sfwForm WHERE FormID = P.FormID) AS '表單名稱'";
            sqlStr.SQL  = "\t,P.WorkUserName AS '承辦人'";
            sqlStr.SQL  = "\t,P.FormNumber AS '請購編號'";
            sqlStr.SQL  = "\t,P.Descript AS '說明'";
            sqlStr.SQL  = "\t,P.CreateDTime AS '確認核銷時間'";
            sqlStr.SQL  = "\tFROM sfwPayable P";
            //--審核單位會出現"請款作業"有可能重複顯示，主要因為原檢查條件不齊全所致使
            sqlStr.SQL  = "\tWHERE FormPK IN(";
            sqlStr.SQL  = "\t\tSELECT LTRIM(acmYear) + ':' + LTRIM(acmNo) FROM actPayVisa PV Where IsNull(PV.acvPrePayFlag, '0')='0'";
            sqlStr.SQL  = "\t\tGROUP BY acmYear, acmNo";
            sqlStr.SQL  = "\t\tUnion All ";
            sqlStr.SQL  = "\t\tSELECT LTRIM(acmYear) + ':' + LTRIM(acmNo) ";
            sqlStr.SQL  = "\t\tFROM actPayVisa1 PV    GROUP BY acmYear, acmNo  ";
            //--這算真正的請款表單
            sqlStr.SQL  = "\t)";
            // The form must be listed for @payCode in sfwPayableUsers. Only when that table has no
            // row at all for @payCode are the forms from sfwRecMain used instead, those whose work
            // user has this pay code in sysBaseUser.
            sqlStr.SQL  = "\tAND FormID IN(";
            sqlStr.SQL  = "\t\t--列出在 sfwPayableUsers 裡有該 @payCode 的表單編號";
            sqlStr.SQL  = "\t\tSELECT FormID FROM sfwPayableUsers";
            sqlStr.SQL  = "\t\tWHERE payCode = @payCode";
            sqlStr.SQL  = "\t\tUNION";
            sqlStr.SQL  = "\t\t--聯集(若在 sfwPayableUsers 裡沒有該人員的話，則找出請示階段是否有該承辦人提出申請的表單編號)";
            sqlStr.SQL  = "\t\tSELECT FormID FROM sfwRecMain";
            sqlStr.SQL  = "\t\tWHERE WorkUserNo IN (SELECT PK_usrNo FROM sysBaseUser WHERE payCode = @payCode)";
            sqlStr.SQL  = "\t\tAND (SELECT COUNT(*) FROM sfwPayableUsers WHERE payCode = @payCode) = 0";
            sqlStr.SQL  = "\t\tGROUP BY FormID";
            sqlStr.SQL  = "\t)";
            sqlStr.SQL  = ") TB--End FROM";
            sqlStr.SQL  = "WHERE 1 = 1";
            // The form filter is applied only when the request value names a member of
            // SignFlowForm; Enum.IsDefined compares names with case. The value is then upper-cased
            // and passed as a parameter.
            if (!string.IsNullOrEmpty(Request[SysModule.FILTER_FORM_ID_NAME]))
            {
                if (Enum.IsDefined(typeof(SignFlowForm), Request[SysModule.FILTER_FORM_ID_NAME]))
                {
                    sqlStr.SQL = "AND FormID = @FormID";
                    paramStr.Add("@FormID", Request[SysModule.FILTER_FORM_ID_NAME].ToUpper());
                }
            }
            if (!string.IsNullOrEmpty(Request[SysModule.FILTER_FORM_NUMBER_NAME]))
            {
                // The number filter matches any 請購編號 containing the URL-decoded, trimmed request
                // value, and it is passed as a parameter, not pasted into the SQL.
                sqlStr.SQL = "AND 請購編號 LIKE '%' + @FormNumber + '%'";
                paramStr.Add("@FormNumber", HttpUtility.UrlDecode(Request[SysModule.FILTER_FORM_NUMBER_NAME].Trim()));
            }
            // The descending order on 請購編號 belongs to the SELECT … INTO that assigns RowID, so
            // pages are cut from that numbering.
            sqlStr.SQL  = " Order By [請購編號] Desc ";

            sqlStr.SQL  = "SELECT (SELECT COUNT(*) FROM #TB) AS RecordCount,* FROM #TB";
            sqlStr.SQL  = "WHERE RowID BETWEEN @BeginRowID AND @EndRowID";

            paramStr.Add("@BeginRowID", BeginRowID);
            paramStr.Add("@EndRowID"  , EndRowID);
            paramStr.Add("@payCode"   , payCode);

            DataTable dtb = CtrlDB.ExecQuery(sqlStr, paramStr);

            CtrlWebControl.GridCtrl.SetDataSourceAndBind(ref grid, dtb);
            int RecordCount = 0;
            // An empty page, or a total that does not parse, leaves RecordCount at 0 for the
            // pager.
            if (dtb.Rows.Count > 0) int.TryParse(dtb.Rows[0][0].ToString(), out RecordCount);
            pager.RecordCount = RecordCount;
        }
        //----------------------------------------------

        protected void grid_SelectedIndexChanged(object sender, EventArgs e)
        {
            
        }
    }
}
