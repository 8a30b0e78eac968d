/*
 * Carries the action a sign-off button raised: its id, name and caption, plus an ActionType
 * derived from the id in the constructor.
 */
using TM.Controller;
using System;
using System.Web;

namespace UI.SignFlow.Web
{
    #region delegate and EventArg
        
    /// <summary>
    /// 處理簽核按鈕, 回傳簽核動作參數
    /// </summary>
    public class OnActionButtonClickEventArgs : EventArgs
    {
        private string _ActID;
        private string _ActName;
        private string _DispBtnText;
        /// <summary>
        /// Set by the constructor's switch, and replaceable afterwards through the public ActType
        /// setter.
        /// </summary>
        private ActionType _ActType;
        /// <summary>
        /// 動作代號
        /// </summary>
        public string ActID { get { return _ActID; } set { _ActID = value; } }
        /// <summary>
        /// 動作名稱
        /// </summary>
        public string ActName { get { return _ActName; } set { _ActName = value; } }
        /// <summary>
        /// 按鈕顯示名稱
        /// </summary>
        public string DispBtnText { get { return _DispBtnText; } set { _DispBtnText = value; } }
        /// <summary>
        /// 簽核動作觸發類型
        /// </summary>
        public ActionType ActType { get { return _ActType; } set { _ActType = value; } }
        /// <summary>
        /// ActionButton Caller 1
        /// </summary>
        /// <param name="ActID"></param>
        /// <param name="ActName"></param>
        /// <param name="DispBtnText"></param>
        public OnActionButtonClickEventArgs(string ActID, string ActName, string DispBtnText)
        {
            // The id is matched after ToUpper, so "approve" and "Approve" both map to APPROVE; a
            // null ActID fails at that call before any mapping.
            _ActID = ActID; _ActName = ActName; _DispBtnText = DispBtnText;
            //紀錄所有含流程需求者為一項按鈕時, 按鈕觸發的操作類行與行為
            switch (_ActID.ToUpper())
            {
                case "APPROVE":
                    _ActType = ActionType.APPROVE; break; //同意本層簽核
                case "SENDING":
                    _ActType = ActionType.SENDING; break; //送本層簽核
                case "BACK_TO_PREVIOUS_LEVEL":
                    _ActType = ActionType.BACK_TO_PREVIOUS_LEVEL; break; //退前層簽核
                case "BACK_TO_APPLICANT":
                    _ActType = ActionType.BACK_TO_APPLICANT; break; //退申請人
                case "DECIDE":
                    _ActType = ActionType.DECIDE;break;
                case "REPLACE_DECIDE":
                    _ActType = ActionType.REPLACE_DECIDE; break;
                // Any other id throws, so a constructed instance always starts with one of the six
                // mapped action types.
                default:
                    throw new Exception("按鈕動作指令設定發生錯誤，請洽系統管理人員。");
            }
        }
    }

    #endregion
}
