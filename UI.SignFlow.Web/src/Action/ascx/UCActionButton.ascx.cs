/*
 * Builds the action buttons of one form level from the sfwLevelButtonSet table and reports a click
 * through the OnActionButtonClick event. CreateButtonOnPageLoad queries the level's buttons, adds
 * one Button per row to container, and keeps FormID and LevelID in fields. btn_Click later
 * combines those fields with the clicked button's ID to read the action row again, then raises the
 * event with the action ID, name and button text. The fields and the dynamic buttons are not kept
 * between requests, so CreateButtonOnPageLoad must run on every request, postbacks included,
 * before click events are handled.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using TM.ServerControl;
using TM.Controller;
using SELMEREN.SignFlow.DataAccessLayer.ColumnModel;
using SELMEREN.SignFlow.DataAccessLayer.TableModel;
using TM.Controller.FileManager;
using sfwLevelButtonSetCName = SELMEREN.SignFlow.DataAccessLayer.ColumnModel.sfwLevelButtonSet;

namespace UI.SignFlow.Web.Action.ascx
{
    /// <summary>
    /// Renders one button per configured action of a form step, plus a back button, and turns a
    /// click into an OnActionButtonClick event carrying the action, its name and its button text.
    /// </summary>
    public class UCActionButton : System.Web.UI.UserControl
    {
        #region Page Level Variables


        /// <summary>
        /// Set by CreateButtonOnPageLoad and read by btn_Click to find the clicked action's row;
        /// they stay null if CreateButtonOnPageLoad has not run in the current request.
        /// </summary>
        private string FormID;
        private string LevelID;
        #endregion

        protected Panel container;
        protected MessagePanel MessagePanel1;

        /// <summary>
        /// 頁首載入時,動態加入按鈕
        /// </summary>
        /// <param name="FormID"></param>
        /// <param name="LevelID"></param>        
        public void CreateButtonOnPageLoad(string FormID, string FormPK, string LevelID)
        {
            this.FormID = FormID;
            this.LevelID = LevelID;

            // 取得表單關卡按鈕
            string SQL = "SELECT ActID, DispBtnText AS ButtonText " +
                         "FROM sfwLevelButtonSet " +
                         "WHERE FormID = @FormID AND LevelID = @LevelID " +
                         "ORDER BY SortCode";
            DBParam dbParam = new DBParam();
            dbParam.Add("@FormID", FormID);
            dbParam.Add("@LevelID", LevelID);
            DataTable dt = CtrlDB.ExecQuery(SQL, dbParam);


            // When this form and level have no configured buttons, nothing is added, not even the
            // back button.
            if (dt.Rows.Count > 0)
            {
                Button btnTemp = null;
                foreach (DataRow row in dt.Rows)
                {
                    DataRow dr = row;
                    btnTemp = new Button();
                    // The action ID serves as the control ID, which btn_Click reads back to know
                    // the action. It is also the CSS class, so each action can be styled on its
                    // own.
                    btnTemp.ID = CtrlDataRow.GetVal(ref dr, sfwLevelButtonSetCName.ActID);
                    btnTemp.CssClass = CtrlDataRow.GetVal(ref dr, sfwLevelButtonSetCName.ActID);
                    btnTemp.Text = CtrlDataRow.GetVal(ref dr, "ButtonText");                    
                    btnTemp.Click += new EventHandler(btn_Click);                    
                    container.Controls.Add(btnTemp);
                    // The newline literal puts whitespace between the rendered buttons.
                    container.Controls.Add(new LiteralControl("\n"));

                }
                // 增加回上頁按鈕
                btnTemp = new Button();
                // The back button gets no Click handler, so clicking it posts back without raising
                // OnActionButtonClick.
                btnTemp.ID = "back";
                btnTemp.Text = "回上頁";
                btnTemp.CssClass = "back";
                container.Controls.Add(btnTemp);
            }

        }

        /// <summary>
        /// 按鈕點擊事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btn_Click(object sender, EventArgs e)
        {

            string ActID = ((Button)sender).ID;
            // The action is looked up again by form, level and action ID to fetch its name and
            // display text.
            DataTable dt = SysTable.sfwLevelButtonSet.GetDataRow(FormID, LevelID, ActID);
            //無資料表示，不支援此連續關卡審核
            if (dt.Rows.Count == 0)
            {
                // An unknown form, level and action combination is logged and then thrown, so no
                // click is reported.
                var ex = new Exception(string.Format("form id:{0},formLevelID:{1},btn id:{2}-此資料( form id - form level id -btn id)lv .sfwLevelButtonSet不存在", FormID, LevelID, ActID));
                LogManager.SaveLogInfo(ex);
                throw ex;
            }
            // If the lookup returns several rows, only the first is used.
            DataRow dr = dt.Rows[0];
            // Throws if no handler is subscribed, since the event is invoked without a null check.
            OnActionButtonClick(sender, new UI.SignFlow.Web.OnActionButtonClickEventArgs(ActID, CtrlDataRow.GetVal(ref dr, sfwLevelButtonSetCName.ActName), CtrlDataRow.GetVal(ref dr, sfwLevelButtonSetCName.DispBtnText)));

        }

        /// <summary>
        /// 自訂按鈕點擊事件參數
        /// </summary>
        public class OnActionButtonClickEventArgs : EventArgs
        {
            /// <summary>
            /// ActionButton的ID
            /// </summary>
            public string ActionButtonID;
            /// <summary>
            /// 是否通過啟示
            /// </summary>
            public bool IsPass;
            /// <summary>
            /// 退回關卡編號
            /// </summary>
            public string BackLevelID;

            public OnActionButtonClickEventArgs(string ActionButtonID, bool IsPass, string BackLevelID)
            {
                this.ActionButtonID = ActionButtonID;
                this.IsPass = IsPass;
                this.BackLevelID = BackLevelID;
            }

        }

        /// <summary>
        /// 自訂的按鈕點擊事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void OnActionButtonClickEventHandler(object sender, UI.SignFlow.Web.OnActionButtonClickEventArgs e);
        /// <summary>
        /// 設定事件Handler的存取,讓自訂的按鈕事件可以從外部存取
        /// </summary>
        public event OnActionButtonClickEventHandler OnActionButtonClick;


    }
}
