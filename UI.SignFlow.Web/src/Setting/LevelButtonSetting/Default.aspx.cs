/*
 * Lets an administrator choose which approval buttons a form's level shows, with their display
 * text, follow-up URLs and order. The page first makes sure a form ID is in the request. It then
 * fills the form list, the level list and, once both are chosen, a grid of six fixed actions
 * joined with the saved settings. Saving replaces the saved button rows for that form and level
 * with the checked grid rows inside one transaction. Changing form or level navigates to the page
 * again with new request values.
 */
#region Using
using System;
using System.Data;
using System.Data.SqlClient;
using System.Transactions;
using System.Web.UI;
using System.Web.UI.WebControls;
using TM.Controller;
using TM.ServerControl;
using SignFlow.BusinessLayer.Module;
using NCDR.SignFlow.DataAccessLayer.ColumnModel;
using NCDR.SignFlow.DataAccessLayer.TableModel;
#endregion
#region BC 按鈕自訂―公文流關卡設定
/// <summary>
/// 可針對公文流的關卡，自訂審核時的按鈕文字及名稱。
/// </summary>
#endregion

namespace UI.SignFlow.Web.Setting.LevelButtonSetting
{
    public partial class Default : System.Web.UI.Page
    {
        /// <summary>
        /// Maps each DataTable column to the grid control holding its value, for reading the grid
        /// back; IsChecked is typed Boolean so rows can be filtered on it. A new mapping is built
        /// on each read.
        /// </summary>
        private ComparisonTable CurrentCT
        {
            get
            {
                ComparisonTable ct = new ComparisonTable();
                ct.Add("IsChecked", "txtChecked", DataType.Boolean);
                ct.Add(sfwLevelButtonSet.actID, "hdnActID");
                ct.Add(sfwLevelButtonSet.actName, "ltActName");
                ct.Add(sfwLevelButtonSet.dispBtnText, "txtDispBtnText");
                ct.Add(sfwLevelButtonSet.afterExecSuccUrl, "txtAfterExecSuccUrl");
                ct.Add(sfwLevelButtonSet.afterExecSuccUrl1, "txtAfterExecSuccUrl1");
                ct.Add(sfwLevelButtonSet.afterExecSuccUrl2, "txtAfterExecSuccUrl2");
                ct.Add(sfwLevelButtonSet.afterExecSuccUrl3, "txtAfterExecSuccUrl3");
                ct.Add(sfwLevelButtonSet.sortCode, "txtSortCode");
                return ct;
            }
        }

        protected void Page_PreInit(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // Without a form ID the page jumps to the first eligible form by sort order.
                if (string.IsNullOrEmpty(Request[SysModule.FORM_ID_NAME]))
                    RedirectToFirstFormID();
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                LoadOnDefault();
            }
        }

        /// <summary>
        /// Form and level come from the request, not from the controls, so the save targets
        /// whatever the URL names.
        /// </summary>
        protected void btnSave_Click(object sender, EventArgs e)
        {
            string FormID = Request[SysModule.FORM_ID_NAME];
            string LevelID = Request[SysModule.LEVEL_ID_NAME];

            DataRow[] rows;
            // Only checked rows are kept; unchecked actions end up with no saved row after the
            // replace below.
            rows = CtrlWebControl.GridCtrl.ToTable(ref grid, CurrentCT).Select("IsChecked = True");

            // Copies each checked row into a table with the saved-settings schema, adding the form
            // and level keys the grid does not hold.
            DataTable iDataTable = SysTable.sfwLevelButtonSet.EmptyTable;
            foreach (DataRow row in rows)
            {
                DataRow itemRow = row;
                DataRow iRow = iDataTable.NewRow();
                CtrlDataRow.SetVal(ref iRow, sfwLevelButtonSet.formID, FormID);
                CtrlDataRow.SetVal(ref iRow, sfwLevelButtonSet.levelID, LevelID);
                CtrlDataRow.SetVal(ref iRow, sfwLevelButtonSet.actID, CtrlDataRow.GetVal(ref itemRow, sfwLevelButtonSet.actID));
                CtrlDataRow.SetVal(ref iRow, sfwLevelButtonSet.actName, CtrlDataRow.GetVal(ref itemRow, sfwLevelButtonSet.actName));
                CtrlDataRow.SetVal(ref iRow, sfwLevelButtonSet.dispBtnText, CtrlDataRow.GetVal(ref itemRow, sfwLevelButtonSet.dispBtnText));
                CtrlDataRow.SetVal(ref iRow, sfwLevelButtonSet.afterExecSuccUrl, CtrlDataRow.GetVal(ref itemRow, sfwLevelButtonSet.afterExecSuccUrl));
                CtrlDataRow.SetVal(ref iRow, sfwLevelButtonSet.afterExecSuccUrl1, CtrlDataRow.GetVal(ref itemRow, sfwLevelButtonSet.afterExecSuccUrl1));
                CtrlDataRow.SetVal(ref iRow, sfwLevelButtonSet.afterExecSuccUrl2, CtrlDataRow.GetVal(ref itemRow, sfwLevelButtonSet.afterExecSuccUrl2));
                CtrlDataRow.SetVal(ref iRow, sfwLevelButtonSet.afterExecSuccUrl3, CtrlDataRow.GetVal(ref itemRow, sfwLevelButtonSet.afterExecSuccUrl3));
                CtrlDataRow.SetVal(ref iRow, sfwLevelButtonSet.sortCode, CtrlDataRow.GetVal(ref itemRow, sfwLevelButtonSet.sortCode));
                iDataTable.Rows.Add(iRow);
            }

            #region 寫入資料
            SqlConnection iConnection = CtrlDB.DefaultSqlConnection;
            try
            {
                iConnection.Open();
                // Delete and insert share one transaction, so a failure before Commit leaves the
                // previous settings in place.
                SqlTransaction tran = iConnection.BeginTransaction();
                try
                {
                    // All existing rows for this form and level are removed first, so saving with
                    // nothing checked clears the level's buttons.
                    DataTable table = SysTable.sfwLevelButtonSet.GetDataTable(FormID, LevelID, ref tran);
                    foreach (DataRow rowItem in table.Rows)
                    {
                        DataRow iRow = rowItem;
                        SysTable.sfwLevelButtonSet.Delete(ref iRow, ref tran);
                    }

                    foreach (DataRow rowItem in iDataTable.Rows)
                    {
                        DataRow iRow = rowItem;
                        SysTable.sfwLevelButtonSet.Insert(ref iRow, ref tran);
                    }
                    tran.Commit();
                }
                catch (Exception ex)
                {
                    // On failure the error text is shown, and the method returns before the
                    // success message and refresh.
                    MessagePanel1.Show(ex.Message, MessagePanelIcon.Warning);
                    return;
                }
            }
            finally
            {
                // The connection is disposed on every path, including the early return from the
                // catch.
                if (iConnection != null)
                    iConnection.Dispose();
            }
            #endregion
            MessagePanel1.Show("儲存設定成功。", MessagePanelIcon.Success);
            CtrlPage.Refresh();

        }

        /// <summary>
        /// Picking another form reloads the page with that form ID; unlike the level switch, it
        /// does not call UseCurrent before adding the value.
        /// </summary>
        protected void rdosForm_SelectedIndexChanged(object sender, EventArgs e)
        {
            WebParam wp = new WebParam(true);
            wp.Add(SysModule.FORM_ID_NAME, rdosForm.SelectedValue);
            CtrlPage.Go(wp);
        }
        protected void cboLevelSwitch_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index 0 is the placeholder entry with an empty value, so selecting it does nothing.
            if (cboLevelSwitch.SelectedIndex == 0)
                return;
            WebParam wp = new WebParam();
            wp.UseCurrent();
            wp.Add(SysModule.LEVEL_ID_NAME, cboLevelSwitch.SelectedValue);
            CtrlPage.Go(wp);
        }
        protected void grid_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            if (e.CommandName == "Set")
            {
            }
        }

        #region Fuction

        /// <summary>
        /// Finds the first form by SortCode, leaving out the two forms named from SignFlowForm, and
        /// navigates to it; with no such form the page continues without a form ID.
        /// </summary>
        private void RedirectToFirstFormID()
        {
            SQLScript sqlScript = new SQLScript();
            sqlScript.SQL = "SELECT TOP 1 FormID";
            sqlScript.SQL = "FROM sfwForm";
            sqlScript.SQL = "WHERE FormID NOT IN ('" + SignFlowForm.BusBookWash.ToString() + "','" + SignFlowForm.todoAndConfirm.ToString() + "')";
            sqlScript.SQL = "ORDER BY SortCode";
            DataTable temp = CtrlDB.ExecQuery(sqlScript);
            if (temp.Rows.Count > 0)
            {
                WebParam wp = new WebParam(true);
                wp.Add(SysModule.FORM_ID_NAME, temp.Rows[0]["FormID"].ToString());
                CtrlPage.Go(wp);
            }
            sqlScript = null;
        }
        /// <summary>
        /// Fills the radio list with every form by SortCode, including the two the redirect skips,
        /// and preselects the one named in the request.
        /// </summary>
        private void LoadFormList()
        {
            SQLScript sqlScript = new SQLScript();
            sqlScript.SQL = "SELECT FormID,FormName FROM sfwForm ORDER BY SortCode";
            DataTable temp = CtrlDB.ExecQuery(sqlScript);
            ListItem li;
            foreach (DataRow dr in temp.Rows)
            {
                li = new ListItem(dr["FormName"].ToString(), dr["FormID"].ToString());
                if (dr["FormID"].ToString().Equals(Request[SysModule.FORM_ID_NAME]))
                    li.Selected = true;
                rdosForm.Items.Add(li);
            }
            sqlScript = null;
        }
        /// <summary>
        /// Fills the level drop-down for the given form, headed by an empty-valued placeholder,
        /// then selects the level named in the request.
        /// </summary>
        private void LoadLevelListByFormID(string FormID)
        {
            SQLScript sqlScript = new SQLScript();
            DBParam param = new DBParam();
            sqlScript.SQL = "SELECT LevelID FROM sfwLevel";
            sqlScript.SQL = "WHERE FormID = @FormID";
            sqlScript.SQL = "ORDER BY LevelID";
            param.Add("@FormID", FormID);
            DataTable temp = CtrlDB.ExecQuery(sqlScript, param);
            cboLevelSwitch.Items.Add(new ListItem("請選擇關卡", string.Empty));
            foreach (DataRow dr in temp.Rows)
            {
                // The label parses the level ID as an integer, so "02" shows as "第 2 關" while the
                // item value stays "02"; a non-numeric ID throws.
                cboLevelSwitch.Items.Add(new ListItem("第 " + int.Parse(dr[0].ToString()) + " 關", dr[0].ToString()));
            }
            Control aSelectControl = cboLevelSwitch;
            CtrlWebControl.SetVal(ref aSelectControl, Request[SysModule.LEVEL_ID_NAME]);
        }
        /// <summary>
        /// Lists the six built-in actions together with any settings saved for this form and level.
        /// </summary>
        private void LoadList(string FormID, string LevelID)
        {
            SQLScript sqlScript = new SQLScript();
            DBParam param = new DBParam();
            sqlScript.SQL = "SELECT ";
            // IsChecked is 1 exactly when a saved row joined, meaning the action is enabled for
            // this level.
            sqlScript.SQL = "CONVERT(BIT,(CASE WHEN LBS.FormID IS NULL THEN '0' ELSE '1' END)) AS IsChecked";
            sqlScript.SQL = ",*";
            sqlScript.SQL = "FROM (";
            sqlScript.SQL = "	SELECT 'Approve' AS ActID,'同意' AS ActName,'同意' AS DispBtnText,0 AS Sort";
            sqlScript.SQL = "	UNION SELECT 'Sending' AS ActID,'繼續派送' AS ActName,'繼續派送' AS DispBtnText,1 AS Sort";
            sqlScript.SQL = "	UNION SELECT 'Back_to_Previous_Level' AS ActID,'退上一關' AS ActName,'退上一關' AS DispBtnText,2 AS Sort";
            sqlScript.SQL = "	UNION SELECT 'Back_to_applicant' AS ActID,'退承辦人' AS ActName,'退承辦人' AS DispBtnText,3 AS Sort";
            sqlScript.SQL = "	UNION SELECT 'DECIDE' AS ActID,'決行' AS ActName,'決行' AS DispBtnText,4 AS Sort";
            sqlScript.SQL = "	UNION SELECT 'REPLACE_DECIDE' AS ActID,'代為決行' AS ActName,'代為決行' AS DispBtnText,5 AS Sort";
            // The form and level filters sit in the join condition, not in a WHERE clause, so
            // actions without a saved row still appear, unchecked.
            sqlScript.SQL = ") TB LEFT JOIN sfwLevelButtonSet LBS";
            sqlScript.SQL = "	ON TB.ActID = LBS.ActID";
            sqlScript.SQL = "AND LBS.FormID = @FormID";	// 正式表單編號
            sqlScript.SQL = "AND LBS.LevelID = @LevelID";	// 關卡編號
            // A saved SortCode wins over the default Sort of 0 to 5; for example, Approve saved
            // with SortCode 9 moves below the unsaved Sending at 1.
            sqlScript.SQL = "ORDER BY ISNULL(LBS.SortCode,TB.Sort)";
            param.Add("@FormID", FormID);
            param.Add("@LevelID", LevelID);
            DataTable temp = CtrlDB.ExecQuery(sqlScript, param);
            CtrlWebControl.GridCtrl.SetDataSourceAndBind(ref grid, temp);
        }

        private void LoadOnDefault()
        {
            LoadFormList();
            LoadLevelListByFormID(Request[SysModule.FORM_ID_NAME]);
            // The grid needs both form and level; otherwise the save button is hidden and the grid
            // stays unbound.
            if (!string.IsNullOrEmpty(Request[SysModule.FORM_ID_NAME]) && !string.IsNullOrEmpty(Request[SysModule.LEVEL_ID_NAME]))
                LoadList(Request[SysModule.FORM_ID_NAME], Request[SysModule.LEVEL_ID_NAME]);
            else
            {
                btnSave.Visible = false;
            }
        }

        #endregion


    }
}
