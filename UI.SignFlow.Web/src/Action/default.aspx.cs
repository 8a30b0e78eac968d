/*
 * Serves the sign-flow action page. It checks a short check code taken from the query, shows a
 * form's header, attachment frame and progress list, and turns each clicked action button into a
 * workflow step. Page_PreInit and Page_Load both recompute the check code from FormID, FormPK and
 * LevelID; only on a match, with no redirect pending in the isredirect field, is the button
 * control wired to actbtns_OnActionButtonClick, which dispatches by action type to one EXEC_PROC_
 * method. Most of those methods check the header (sfwRecMain) state, prepare header, detail
 * (sfwRecDtl) and log (sfwRecDtlLog) rows, then call the matching SysOperation method and
 * AfterExecProc inside one TransactionScope. AfterExecProc runs configured follow-up pages and
 * stores the result message and redirect target in hidden fields. Approve, decide and send then
 * mail notifications through SendMail after the scope ends, and Page_LoadComplete redraws the page
 * so it shows the state after the action.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;


using System.Transactions;
using System.Collections.Generic;
using System.Data.SqlClient;

using TM.Controller;
using TM.ServerControl;

using ToolsFun;

using Sys.BusinessLayer.Info;

using BL.Message.BIZ;

using SELMEREN.SignFlow.DataAccessLayer.TableModel;
using SELMEREN.SignFlow.DataAccessLayer.ColumnModel;

using SignFlow.BusinessLayer.Module;

using System.Net.Mail;

namespace UI.SignFlow.Web.Action
{
    public partial class _Default : BasePage
    {
        #region Page_Event

        #region Page_PreInit
        /// <summary>
        /// Runs only on the first request. It compares the check code in the query with six
        /// characters of the MD5 text of FormID + FormPK + LevelID and shows a stop message on a
        /// mismatch. It only displays the message; the buttons are kept away by the same comparison
        /// in Page_Load.
        /// </summary>
        protected void Page_PreInit(object sender, EventArgs e)
        {
            if (false == IsPostBack)
            {
                // Stays empty while the code is valid. Either test below sets the same text, so a
                // missing code and a wrong code look the same to the user.
                string strMessage = string.Empty;
                if (string.IsNullOrEmpty(Request[SysModule.CHECK_CODE_NAME]))
                    strMessage = "檢查碼不正確，請從待辦單元重新進入。";

                // Substring(25, 6) takes the six characters starting at index 25, so the hash text
                // must be at least 31 characters long. The input order FormID, FormPK, LevelID
                // must match the way the code in the query was produced, or every request fails
                // the check.
                string strCheckCode = CtrlEncryption.GetMD5Text(FormID + FormPK + LevelID).Substring(25, 6);
                // String.Compare ranks null below any string, so an absent code also gives a
                // non-zero result and sets the message again.
                if (System.String.Compare(strCheckCode, Request[SysModule.CHECK_CODE_NAME]) != 0)
                    strMessage = "檢查碼不正確，請從待辦單元重新進入。";

                // A non-empty message means one of the two checks failed; the page still goes on
                // loading.
                if (strMessage.Length > 0)
                    MessagePanel1.Show(strMessage, MessagePanelIcon.Stop);
            }
        }
        #endregion

        #region Page_Load
        /// <summary>
        /// Runs on every request. On the first request it stores the referrer as the default
        /// redirect target. Then, if no redirect is pending and the check code matches, it hooks
        /// the click handler and builds the buttons. Event handlers are not kept between requests,
        /// so the hookup must be repeated on each postback for actbtns_OnActionButtonClick to fire.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (IsPostBack == false)
            {
                // Empty when the browser sent no referrer. AfterExecProc and the already-sent
                // branches later overwrite this field with their own targets.
                url.Value = (Request.UrlReferrer != null) ? Request.UrlReferrer.AbsoluteUri : string.Empty;
            }
            // isredirect becomes "1" once an action has finished, so later postbacks from the same
            // page neither rebuild the buttons nor raise a second action. The check code is tested
            // again here because Page_PreInit only shows a message.
            if (isredirect.Value != "1" && CtrlEncryption.GetMD5Text(FormID + FormPK + LevelID).Substring(25, 6) == Request[SysModule.CHECK_CODE_NAME])
            {
                actbtns.OnActionButtonClick += new ascx.UCActionButton.OnActionButtonClickEventHandler(actbtns_OnActionButtonClick);

                // Buttons are built only when both keys are present; with an empty FormID or
                // FormPK the handler is hooked but there is no button to raise it.
                if (FormID.Length > 0 && FormPK.Length > 0)
                {
                    string strCurrentLevelID = SysModule.GetCurrentLevelID(FormID, FormPK);

                    // Buttons are built for the LevelID from the query, which is also the level
                    // every action method later compares with the header's CurrentLevelID.
                    actbtns.CreateButtonOnPageLoad(FormID, FormPK, LevelID);
                }
            }
        }

        /// <summary>
        /// LoadComplete fires after postback control events, so the header, attachment frame and
        /// progress list reflect any change an action made during this same request.
        /// </summary>
        protected void Page_LoadComplete(object sender, EventArgs e)
        {
            LoadOnDefault();
        }
        #endregion

        #region actbtns_OnActionButtonClick
        /// <summary>
        /// Every branch passes the page's FormID, FormPK and LevelID along with the click
        /// arguments. An ActType with no branch only shows a configuration error and changes no
        /// data.
        /// </summary>
        protected void actbtns_OnActionButtonClick(object sender, OnActionButtonClickEventArgs e)
        {
            switch (e.ActType)
            {
                case ActionType.APPROVE:
                    EXEC_PROC_APPROVE(FormID, FormPK, LevelID, e);
                    break;
                case ActionType.SENDING:
                    EXEC_PROC_SENDING(FormID, FormPK, LevelID, e);
                    break;
                case ActionType.BACK_TO_PREVIOUS_LEVEL:
                    EXEC_PROC_BACK_TO_PREVIOUS_LEVEL(FormID, FormPK, LevelID, e);
                    break;
                case ActionType.BACK_TO_APPLICANT:
                    EXEC_PROC_BACK_TO_APPLICANT(FormID, FormPK, LevelID, e);
                    break;
                case ActionType.DECIDE:
                    EXEC_PROC_DECIDE(FormID, FormPK, LevelID, e);
                    break;
                case ActionType.REPLACE_DECIDE:
                    EXEC_PROC_REPLACE_DECIDE(FormID, FormPK, LevelID, e);
                    break;
                default:
                    MessagePanel1.Show("按鈕動作指令設定發生錯誤，請洽系統管理人員。", MessagePanelIcon.Stop);
                    break;
            }
        }
        #endregion

        #region LoadOnDefault
        /// <summary>
        /// Fills the read-only parts of the page. The header literals stay blank when no sfwRecMain
        /// row exists, but the level lookup below needs a sfwLevel row for FormID and LevelID,
        /// since Rows[0] throws on an empty table.
        /// </summary>
        private void LoadOnDefault()
        {
            //載入單頭
            DataTable dt = SysTable.sfwRecMain.GetDataRow(this.FormID, this.FormPK);
            DataRow dr;
            if (dt.Rows.Count > 0)
            {
                dr = dt.Rows[0];
                // ltFormNumber has to be set before the attachment block, which reads it back for
                // the FN and acmWordNum parameters.
                ltFormNumber.Text = CtrlDataRow.GetVal(ref dr, sfwRecMain.FormNumber);
                ltDescript.Text = CtrlDataRow.GetVal(ref dr, sfwRecMain.Descript);
            }

            //載入附件
            DataTable dtLevel = SysTable.sfwLevel.GetDataRow(this.FormID, this.LevelID);
            DataRow drLevel = dtLevel.Rows[0];
            string TargetURI = CtrlDataRow.GetVal(ref drLevel, sfwLevel.TargetURI);
            //TargetURI:~/Form/Attach/ATI_sfwAttach.aspx?type=R

            TargetURI = TargetURI.Replace("type=A", "type=R");

            // A blank TargetURI hides the attachment placeholder instead of loading an empty
            // frame.
            if (TargetURI.Trim().Length > 0)
            {
                string NextUrl;
                WebParam WP = new WebParam();
                WP.Add("FID", this.FormID);
                WP.Add("PK", this.FormPK);
                // FN and acmWordNum both carry the same URL-encoded form number.
                WP.Add("FN", HttpUtility.UrlEncode(this.ltFormNumber.Text));
                WP.Add("acmWordNum", HttpUtility.UrlEncode(this.ltFormNumber.Text));

                // Chooses the separator. The configured ~/Form/Attach/ATI_sfwAttach.aspx?type=R
                // already has a query, so the parameters follow an &, giving ...?type=R& and then
                // the WebParam text; a URI without ? gets ? instead.
                if (TargetURI.IndexOf("?") > -1)
                    NextUrl = TargetURI + "&" + WP.ToString();
                else
                    NextUrl = TargetURI + "?" + WP.ToString();

                // The root path from CtrlPage is put in front of the configured relative URI to
                // form the iframe src.
                iatturl.Attributes.Add("src", CtrlPage.GetHttpRootPath() + NextUrl);
            }
            else
                phattach.Visible = false;

            //載入進度列表
            progresslist.LoadList(FormID, FormPK);
        }
        #endregion

        #region AfterExecProc
        /// <summary>
        /// Called after the SysOperation call, inside the caller's TransactionScope. It reads the
        /// sfwLevelButtonSet row for this form, level and action and runs up to four follow-up
        /// pages, in the order URL_A1, URL_A2, URL_B, URL_C. It then shows the result message and
        /// stores the redirect target, flag and message in hidden fields. Any exception from a
        /// page, or a configured page with no file, propagates, so the caller shows the error and
        /// leaves its scope without Complete.
        /// </summary>
        private void AfterExecProc(string FormID, string LevelID, OnActionButtonClickEventArgs e,
        string DefaultMessage, Boolean IsRedirect, string RedirectUrl, string RedirectMessage)
        {
            // The physical path of this page is used to turn each follow-up file into a path
            // relative to this page for Server.Execute.
            String CurrentPath = Request.PhysicalPath;

            //叫用WebForm作額外的動作執行
            DataTable dt = SysTable.sfwLevelButtonSet.GetDataRow(FormID, LevelID, e.ActID);
            // Needs a button-set row; Rows[0] throws when the action has no configuration for this
            // level.
            DataRow dr = dt.Rows[0];

            WebParam wp = new WebParam();
            // FormPK here is the page property, not a parameter. The follow-up pages receive the
            // case id and the form keys under the SysModule names, and the form keys again as
            // FormID and FormPK.
            wp.Add(SysModule.CASE_ID_NAME, SysModule.GetCaseID(FormID, FormPK));
            wp.Add(SysModule.FORM_ID_NAME, FormID);
            wp.Add(SysModule.FORM_PK_NAME, FormPK);
            wp.Add("FormID", FormID);
            wp.Add("FormPK", FormPK);

            string strMessage = String.Empty;

            // Each URL column is optional and a blank value skips that step. A set value is mapped
            // under the application root, checked on disk and executed within this request, with
            // the WebParam query, while the caller's TransactionScope is still open.
            string ExecUrl = CtrlDataRow.GetVal(ref dr, sfwLevelButtonSet.URL_A1);
            if (ExecUrl.Trim().Length > 0)
            {
                ExecUrl = Server.MapPath("~/" + ExecUrl);
                if (System.IO.File.Exists(ExecUrl))
                {
                    try
                    {
                        // Server.Execute runs the target page synchronously and returns here when
                        // it ends, so the next step starts only after this one.
                        Server.Execute(SysModule.GetRelativePath(CurrentPath, ExecUrl) + "?" + wp.ToString());
                    }
                    catch
                    {
                        throw;
                    }
                }
                else
                {
                    // Throwing makes the caller show this text and end its transaction scope
                    // without Complete, so the action is not finished without its configured page.
                    throw new Exception("系統管理者指定了執行頁面，但系統找不到該檔案，請洽系統管理人員。");
                }
            }

            // Handled the same way as URL_A1; the steps run strictly in column order, and the
            // first failure stops the remaining ones.
            ExecUrl = CtrlDataRow.GetVal(ref dr, sfwLevelButtonSet.URL_A2);
            if (ExecUrl.Trim().Length > 0)
            {
                ExecUrl = Server.MapPath("~/" + ExecUrl);
                if (System.IO.File.Exists(ExecUrl))
                {
                    try
                    {
                        Server.Execute(SysModule.GetRelativePath(CurrentPath, ExecUrl) + "?" + wp.ToString());
                    }
                    catch
                    {
                        throw;
                    }
                }
                else
                {
                    throw new Exception("系統管理者指定了執行頁面，但系統找不到該檔案，請洽系統管理人員。");
                }
            }

            // Third optional step, with the same missing-file rule.
            ExecUrl = CtrlDataRow.GetVal(ref dr, sfwLevelButtonSet.URL_B);
            if (ExecUrl.Trim().Length > 0)
            {
                ExecUrl = Server.MapPath("~/" + ExecUrl);
                if (System.IO.File.Exists(ExecUrl))
                {
                    try
                    {
                        Server.Execute(SysModule.GetRelativePath(CurrentPath, ExecUrl) + "?" + wp.ToString());
                    }
                    catch
                    {
                        throw;
                    }
                }
                else
                {
                    throw new Exception("系統管理者指定了執行頁面，但系統找不到該檔案，請洽系統管理人員。");
                }
            }

            // Fourth and last optional step.
            ExecUrl = CtrlDataRow.GetVal(ref dr, sfwLevelButtonSet.URL_C);
            if (ExecUrl.Trim().Length > 0)
            {
                ExecUrl = Server.MapPath("~/" + ExecUrl);
                if (System.IO.File.Exists(ExecUrl))
                {
                    try
                    {
                        Server.Execute(SysModule.GetRelativePath(CurrentPath, ExecUrl) + "?" + wp.ToString());
                    }
                    catch
                    {
                        throw;
                    }
                }
                else
                {
                    throw new Exception("系統管理者指定了執行頁面，但系統找不到該檔案，請洽系統管理人員。");
                }
            }

            // ExecUrl is reused to hold the ExecProcsAfterHint text, which is appended to the
            // default success message, e.g. the approval text followed by the configured hint.
            ExecUrl = CtrlDataRow.GetVal(ref dr, sfwLevelButtonSet.ExecProcsAfterHint);
            // When strMessage carries text, the buttons are hidden and the text is wrapped in the
            // failure notice that names e.ActName; otherwise the success panel is shown.
            if (strMessage.Trim().Length > 0)
            {
                strMessage = "您執行的【" + e.ActName + " 】動作已正常完成，但後續動作執行發生錯誤，請洽系統管理人員，以下為這次執行的錯誤訊息～<p />" + strMessage;
                MessagePanel1.Show(strMessage, MessagePanelIcon.Stop);
                actbtns.Visible = false;
            }
            else
                MessagePanel1.Show(DefaultMessage + ExecUrl, MessagePanelIcon.Infomation2);

            // These hidden fields carry the redirect. isredirect "1" also makes Page_Load skip
            // building buttons on the next postback.
            url.Value = RedirectUrl;
            isredirect.Value = (IsRedirect) ? "1" : string.Empty;
            redirectmsg.Value = RedirectMessage;
        }
        #endregion

        #endregion

        #region EXEC_PROC
        #region EXEC_PROC_APPROVE
        /// <summary>
        /// Approves the current level. It collects the send data through SysTableCollect, then
        /// moves the header to the next level, or marks it submitted and decided at the last level.
        /// It saves both together with the follow-up pages in one transaction and afterwards mails
        /// either the next level's users or, on completion, the payment contacts.
        /// </summary>
        protected void EXEC_PROC_APPROVE(string FormID, string FormPK, string LevelID, OnActionButtonClickEventArgs e)
        {
            FormInfo pForm = new FormInfo();
            pForm.FormID = FormID;
            pForm.FormPK = FormPK;
            pForm.LevelID = LevelID;
            pForm.ActID = e.ActID;
            pForm.ActName = e.ActName;
            pForm.DispBtnText = e.DispBtnText;
            // Formatting with the current culture and parsing back drops the time, so PassDate is
            // today at midnight.
            pForm.PassDate = DateTime.Parse(DateTime.Now.ToShortDateString());
            // A blank memo is replaced by the default approval text.
            pForm.Memo = (txtMemo.Text.Trim().Length > 0) ? txtMemo.Text : "同意此案件";

            string strErrorMessage;
            // A non-empty strErrorMessage means the collection was refused; the message is shown
            // and nothing is written.
            DataTable dtSendData = SysTableCollect.CollectProcApprove(pForm, out strErrorMessage);

            if (strErrorMessage.Length > 0)
                MessagePanel1.Show(strErrorMessage, MessagePanelIcon.Infomation2);
            else
            {
                #region
                DataTable dtRecMain = SysTable.sfwRecMain.GetDataRow(FormID, FormPK);
                DataRow dr = dtRecMain.Rows[0];

                //更新下一關關卡代號
                string NextLevelID = SysModule.GetNextLevelID(FormID, LevelID);
                // An empty NextLevelID means LevelID is the last level, which switches the method
                // from advancing the level to completing the form.
                if (NextLevelID.Length > 0)
                {
                    // If the header already sits on the next level, another user has already sent
                    // the form from this level. For example, with levels 10 then 20, acting on 10
                    // while the header says 20. The page then shows a notice, sets a redirect to
                    // Done/ and returns before any write or mail.
                    if (CtrlDataRow.GetVal(ref dr, sfwRecMain.CurrentLevelID).Equals(NextLevelID))
                    {
                        MessagePanel1.Show("此表單已經被送出了。", MessagePanelIcon.Infomation2);

                        url.Value = SysModule.SignFlowAbsoluteUri + "Done/";
                        isredirect.Value = "1";
                        redirectmsg.Value = "此表單已經被送出了，現在畫面即將轉頁至經辦事項單元。";

                        return;
                    }

                    // These changes exist only in the DataRow until dtRecMain is handed to
                    // SysOperation.EXEC_PROC_APPROVE together with dtSendData.
                    CtrlDataRow.SetVal(ref dr, sfwRecMain.CurrentLevelID, NextLevelID);
                    CtrlDataRow.SetVal(ref dr, sfwRecMain.LastModifyDTime, DateTime.Now);
                    CtrlDataRow.SetVal(ref dr, sfwRecMain.LastModifyUserNo, SysSessions.default_UserSysNo);
                    CtrlDataRow.SetVal(ref dr, sfwRecMain.LastModifyUserName, SysSessions.default_UserName);
                    CtrlDataRow.SetVal(ref dr, sfwRecMain.LastLogMemo, txtMemo.Text);
                }
                else
                {
                    //更新完成狀態
                    CtrlDataRow.SetVal(ref dr, sfwRecMain.SubmitStatus, "1");
                    // At the last level the form is marked both submitted and decided, with
                    // today's date, the current time and the session's default user.
                    CtrlDataRow.SetVal(ref dr, sfwRecMain.DecisionStatus, "1");

                    CtrlDataRow.SetVal(ref dr, sfwRecMain.DecisionDate, DateTime.Today);
                    CtrlDataRow.SetVal(ref dr, sfwRecMain.DecisionDTime, DateTime.Now);
                    CtrlDataRow.SetVal(ref dr, sfwRecMain.DecisionUserNo, SysSessions.default_UserSysNo);
                    CtrlDataRow.SetVal(ref dr, sfwRecMain.DecisionUserName, SysSessions.default_UserName);
                }

                // The SysOperation call and the follow-up pages run in one scope, and Complete is
                // reached only if both succeed; otherwise the scope is disposed without it.
                using (TransactionScope ts = new TransactionScope())
                {
                    try
                    {
                        SysOperation.EXEC_PROC_APPROVE(dtRecMain, dtSendData);
                        AfterExecProc(FormID, LevelID, e, @"您已經同意了這個關卡",
                        true, SysModule.SignFlowAbsoluteUri + @"/Todo",
                        "您已經同意此關卡，現在畫面即將轉頁至待辦事項單元。");

                        ts.Complete();
                    }
                    catch (Exception ex)
                    {
                        // Returning here also skips the notification block, so mail goes out only
                        // for a completed scope.
                        MessagePanel1.Show(ex.Message, MessagePanelIcon.Error1);
                        return;
                    }
                }
                #endregion

                #region 增加送至下一關代辦通知信件
                // Mail is sent after the scope has been disposed. An error while mailing is not
                // caught here and cannot undo the saved approval.
                if (NextLevelID.Length == 0)
                {
                    // On this last-level path SubmitStatus was set to "1" above, so the test
                    // passes whenever the method gets here.
                    if (CtrlDataRow.GetVal(ref dr, sfwRecMain.SubmitStatus).Equals("1"))
                    {
                        //通知到該單位負責付款的人
                        if ((FormID == SignFlowForm.Payment0.ToString()) ||
                        (FormID == SignFlowForm.Payment1.ToString()) ||
                        (FormID == SignFlowForm.Payment2.ToString()) ||
                        (FormID == SignFlowForm.Payment3.ToString()) ||
                        (FormID == SignFlowForm.Advance.ToString()))
                        {
                            // CreateUnitNo must hold an integer, because Int32.Parse throws on
                            // blank or non-numeric text. The unit number maps to a pay code, and
                            // the pay code to one address.
                            Int32 PaySubCode = Int32.Parse(CtrlDataRow.GetVal(ref dr, sfwRecMain.CreateUnitNo));
                            string CreateUserName = CtrlDataRow.GetVal(ref dr, sfwRecMain.CreateUserName);
                            string PayCode = SysModule.GetPayCode(PaySubCode);
                            string PayEMail = SysModule.GetPayEMail(PayCode);

                            if (PayEMail.Trim().Length > 0)
                            {
                                List<MailAddress> Receiver = new List<MailAddress>();

                                // The address is labelled with the form creator's name, which
                                // SendMail later uses as the receiver name.
                                if (!string.IsNullOrEmpty(PayEMail)) Receiver.Add(new MailAddress(PayEMail, CreateUserName));

                                SendMail(FormID, FormPK, LevelID, Receiver);
                            }
                        }
                        else if (FormID == SignFlowForm.SubPayable.ToString())
                        {
                            // For SubPayable every user returned by GetPayableUsers is a
                            // candidate. Users without an address are skipped, and an empty list
                            // makes SendMail send nothing.
                            Dictionary<string, string> PayableUsers = SysModule.GetPayableUsers();

                            List<MailAddress> Receiver = new List<MailAddress>();

                            foreach (KeyValuePair<string, string> pair in PayableUsers)
                            {
                                string PayCode = pair.Key;
                                string PayName = pair.Value;

                                string PayEMail = SysModule.GetPayEMail(PayCode);

                                if (!string.IsNullOrEmpty(PayEMail)) Receiver.Add(new MailAddress(PayEMail, PayName));
                            }

                            SendMail(FormID, FormPK, LevelID, Receiver);
                        }
                        #region 出納結報
                        else if (FormID == SignFlowForm.Expense.ToString())
                        {
                            //通知到該單位負責付款的人
                            Int32 PaySubCode = Int32.Parse(CtrlDataRow.GetVal(ref dr, sfwRecMain.CreateUnitNo));
                            // Expense forms use the same unit-based payer lookup as the payment
                            // forms.
                            string CreateUserName = CtrlDataRow.GetVal(ref dr, sfwRecMain.CreateUserName);
                            string PayCode = SysModule.GetPayCode(PaySubCode);
                            string PayEMail = SysModule.GetPayEMail(PayCode);

                            if (PayEMail.Trim().Length > 0)
                            {
                                List<MailAddress> Receiver = new List<MailAddress>();

                                if (!string.IsNullOrEmpty(PayEMail)) Receiver.Add(new MailAddress(PayEMail, CreateUserName));

                                SendMail(FormID, FormPK, LevelID, Receiver);
                            }
                        }
                        #endregion
                    }
                }
                else
                {
                    // Before the last level, the users returned for the next level are notified.
                    // Each key is looked up with GetPayEMail, and blank addresses are skipped.
                    Dictionary<string, string> PayableUsers = SysModule.GetNextPassAndDecideUsers(FormID, NextLevelID);

                    List<MailAddress> Receiver = new List<MailAddress>();

                    foreach (KeyValuePair<string, string> pair in PayableUsers)
                    {
                        string PayCode = pair.Key;
                        string PayName = pair.Value;

                        string PayEMail = SysModule.GetPayEMail(PayCode);

                        if (PayEMail.Trim().Length > 0)
                            Receiver.Add(new MailAddress(PayEMail, PayName));
                    }

                    // SendMail still gets LevelID, the level just approved, so the mail describes
                    // this step's detail row.
                    SendMail(FormID, FormPK, LevelID, Receiver);
                }
                #endregion
            }
        }
        #endregion

        #region SendMail

        /// <summary>
        /// Sends one notification per address, each through BLMail.SendMail with a single-recipient
        /// list, the fixed memo text, WMNO 5 and a map of values. The header row and the detail row
        /// for FormID, FormPK and LevelID must both exist, because Rows[0] is read before the loop,
        /// even when lstMail is empty.
        /// </summary>
        private void SendMail(string FormID, string FormPK, string LevelID, List<MailAddress> lstMail)
        {
            DataTable dtRecMain = SysTable.sfwRecMain.GetDataRow(FormID, FormPK);
            DataRow drRecMain = dtRecMain.Rows[0];

            DataTable dtRecDtl = SysTable.sfwRecDtl.GetDataRow(FormID, FormPK, LevelID);
            DataRow drRecDtl = dtRecDtl.Rows[0];

            Int32 WMNO = 5;
            string Memo = "來自動支請購系統的通知信件";
            foreach (MailAddress ma in lstMail)
            {
                string receiverDisplayName = ma.DisplayName;
                string receiverAddress = ma.Address;
                // The header and detail values are the same for every recipient; only the receiver
                // name changes between iterations.
                string ProcessName = SysModule.GetFormName(CtrlDataRow.GetVal(ref drRecMain, sfwRecMain.FormID));
                string Applicant = CtrlDataRow.GetVal(ref drRecMain, sfwRecMain.CreateUserName);
                string FormNumber = CtrlDataRow.GetVal(ref drRecMain, sfwRecMain.FormNumber);
                string Descript = CtrlDataRow.GetVal(ref drRecMain, sfwRecMain.Descript);
                // Stored times are read as text and parsed back. A blank CreateDTime,
                // ExecPersonDTime or ExecDate makes DateTime.Parse throw, which stops the
                // remaining mails.
                DateTime CreateDTime = DateTime.Parse(CtrlDataRow.GetVal(ref drRecMain, sfwRecMain.CreateDTime));
                string CreateDTimeString = CreateDTime.ToString();
                string FormSenderName = receiverDisplayName;
                DateTime ExecuteDTime = DateTime.Parse(CtrlDataRow.GetVal(ref drRecDtl, sfwRecDtl.ExecPersonDTime));
                string ExecuteDTimeString = ExecuteDTime.ToString();
                string ExecUserName = CtrlDataRow.GetVal(ref drRecDtl, sfwRecDtl.ExecUserName);//執行承辦人
                string ActName = CtrlDataRow.GetVal(ref drRecDtl, sfwRecDtl.ActName);//執行關卡
                DateTime ExecDate = DateTime.Parse(CtrlDataRow.GetVal(ref drRecDtl, sfwRecDtl.ExecDate));
                // Only the date part of ExecDate is put in the mail.
                string ExecDateString = ExecDate.ToShortDateString();
                string DecideMessage = CtrlDataRow.GetVal(ref drRecDtl, sfwRecDtl.Memo);//決行人員意見
                // A new map is built for each recipient, so the Add calls below never meet a key
                // that is already present.
                Dictionary<string, string> map = new Dictionary<string, string>();
                if (map.ContainsKey("Receiver"))
                {
                    map["Receiver"] = receiverDisplayName;
                }
                else
                {
                    map.Add("Receiver", receiverDisplayName);
                }
                // These keys are the names under which BLMail.SendMail receives the values;
                // renaming one changes what it gets.
                map.Add("FormName", ProcessName);
                map.Add("Applicant", Applicant);
                map.Add("FormNumber", FormNumber);
                map.Add("Descript", Descript);
                map.Add("CreateDTimeString", CreateDTimeString);
                map.Add("ExecuteDTimeString", ExecuteDTimeString);
                map.Add("ExecUserName", ExecUserName);
                map.Add("ActName", ActName);
                map.Add("ExecDateString", ExecDateString);
                map.Add("Memo", DecideMessage);

                List<MailAddress> Lst = new List<MailAddress>();
                Lst.Add(new MailAddress(receiverAddress, receiverDisplayName));
                // Each mail is sent on its own, so every recipient sees only their own address and
                // name.
                BLMail.SendMail(Lst, Memo, WMNO, map);
            }
        }

        #endregion

        #region 退上一關 EXEC_PROC_BACK_TO_PREVIOUS_LEVEL
        /// <summary>
        /// Returns the form one level back, or to the applicant when there is no earlier level.
        /// Three guards must pass: the header's current level equals LevelID, and the form is
        /// neither decided nor submitted. A log row excluded from statistics is built first, then
        /// the header and the earlier level's detail row are saved with the log in one transaction.
        /// </summary>
        protected void EXEC_PROC_BACK_TO_PREVIOUS_LEVEL(string FormID, string FormPK, string LevelID, OnActionButtonClickEventArgs e)
        {
            //檢查關卡是否可執行這個動作
            DataTable dt1 = SysTable.sfwRecMain.GetDataRow(FormID, FormPK);
            DataRow dr = dt1.Rows[0];

            // The guards run in this order, so a form on another level reports a permission
            // message even when it is also decided.
            if (!CtrlDataRow.GetVal(ref dr, sfwRecMain.CurrentLevelID).Equals(LevelID))
                MessagePanel1.Show("您沒有權限操作此單據。", MessagePanelIcon.Infomation2);
            else if (CtrlDataRow.GetVal(ref dr, sfwRecMain.DecisionStatus).Equals("1"))
                MessagePanel1.Show("此單據已決行，不可執行" + e.DispBtnText, MessagePanelIcon.Infomation2);
            else if (CtrlDataRow.GetVal(ref dr, sfwRecMain.SubmitStatus).Equals("1"))
                MessagePanel1.Show("此單據已完成流程，不可執行" + e.DispBtnText, MessagePanelIcon.Infomation2);
            else
            {
                #region

                //退上一關卡的紀錄標記為未納入統計的含意是：
                //一個承辦人（稱為 A承辦）遞件上一個關卡，交由另一個承辦人（稱為 B承辦）處理，
                //當 B承辦完成工作並遞件交由 A承辦，A承辦發生退回這一筆 B承辦的工作，A承辦要重新做簽核
                //這時候B承辦本來就有做（廢棄不用的）簽核，又因為要統計 B承辦的工作量時會重複計算到，
                //所以，A承辦退件這個動作要紀錄起來但要做未納入統計的標記。起這個邏輯最主要是這個意思。

                //建立將寫入 Log 的物件
                DataTable dtLog = SysTable.sfwRecDtlLog.EmptyTable;
                DataRow drLog = dtLog.NewRow();
                CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.FormID, FormID);
                CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.FormPK, FormPK);
                CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.LevelID, LevelID);
                // SerialNo comes from GetMAXLogSerialNo for this form and is set once for this
                // single log row.
                CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.SerialNo, SysModule.GetMAXLogSerialNo(FormID, FormPK));
                CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ActID, e.ActID);
                CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ActName, e.ActName);
                CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.DispBtnText, e.DispBtnText);
                // "0" excludes this log entry from action statistics, for the reason given above.
                CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.IsComputingActionStat, "0");

                DateTime dtime = DateTime.Parse(DateTime.Now.ToShortDateString());

                CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ExecDate, dtime);
                CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ExecuteDTime, DateTime.Now);
                // Exec* fields are taken from the session's default user and ExecPerson* fields
                // from the login user; both are recorded.
                CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ExecUserNo, SysSessions.default_UserSysNo);
                CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ExecUserName, SysSessions.default_UserName);
                CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.Memo, txtMemo.Text);
                CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ExecPersonNo, SysSessions.login_UserSysNo);
                CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ExecPersonName, SysSessions.login_UserName);
                CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ExecPersonDTime, DateTime.Now);
                CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.IP, Request.UserHostAddress);
                dtLog.Rows.Add(drLog);

                //取得上一關卡的編號
                String PreviousLevelID = SysModule.GetPreviousLevelID(FormID, LevelID);
                using (TransactionScope ts = new TransactionScope())
                {
                    try
                    {
                        // With no earlier level, the back-to-applicant operation is used with
                        // every detail row of the form.
                        if (PreviousLevelID.Length == 0)
                        {
                            DataTable dt2 = SysTable.sfwRecDtl.GetDataTable(FormID, FormPK);
                            SysOperation.EXEC_PROC_BACK_TO_APPLICANT(dt1, dt2, dtLog);
                        }
                        else
                        {
                            // The header moves to the previous level and SubmitStatus is reset to
                            // "0"; only the previous level's detail row is passed along.
                            CtrlDataRow.SetVal(ref dr, sfwRecMain.CurrentLevelID, PreviousLevelID);
                            CtrlDataRow.SetVal(ref dr, sfwRecMain.SubmitStatus, "0");
                            DataTable dt2 = SysTable.sfwRecDtl.GetDataRow(FormID, FormPK, PreviousLevelID);
                            SysOperation.EXEC_PROC_BACK_TO_PREVIOUS_LEVEL(dt1, dt2, dtLog);
                        }

                        AfterExecProc(FormID, LevelID, e, "退上一關動作已完成。",
                        true, SysModule.SignFlowAbsoluteUri + "Todo", "執行退上一關已完成，現在畫面即將轉頁至待辦事項單元。");

                        ts.Complete();
                    }
                    catch (Exception ex)
                    {
                        MessagePanel1.Show(ex.Message, MessagePanelIcon.Error1);
                        return;
                    }
                }
                #endregion
            }
        }
        #endregion

        #region 退給經辦人 EXEC_PROC_BACK_TO_APPLICANT
        /// <summary>
        /// Sends the form back to its applicant after the same three guards as the previous-level
        /// action. SubPayable forms take a separate path that removes the form's workflow rows.
        /// Every other form logs the action and passes the header and all detail rows to
        /// SysOperation.EXEC_PROC_BACK_TO_APPLICANT inside a TransactionScope.
        /// </summary>
        protected void EXEC_PROC_BACK_TO_APPLICANT(string FormID, string FormPK, string LevelID, OnActionButtonClickEventArgs e)
        {
            //檢查關卡是否可執行這個動作
            DataTable dt1 = SysTable.sfwRecMain.GetDataRow(FormID, FormPK);
            DataRow dr = dt1.Rows[0];

            if (!CtrlDataRow.GetVal(ref dr, sfwRecMain.CurrentLevelID).Equals(LevelID))
                MessagePanel1.Show("您沒有權限操作此單據。", MessagePanelIcon.Infomation2);
            else if (CtrlDataRow.GetVal(ref dr, sfwRecMain.DecisionStatus).Equals("1"))
                MessagePanel1.Show("此單據已決行，不可執行" + e.DispBtnText, MessagePanelIcon.Infomation2);
            else if (CtrlDataRow.GetVal(ref dr, sfwRecMain.SubmitStatus).Equals("1"))
                MessagePanel1.Show("此單據已完成流程，不可執行" + e.DispBtnText, MessagePanelIcon.Infomation2);
            else
            {
                //2011/01/20 執行“退經辦人”的時候，為”應付帳款”的表單需要作其他處理。
                if (FormID == SignFlowForm.SubPayable.ToString())
                {
                    try
                    {
                        EXEC_PROC_BACK_TO_APPLICANT_FOR_PRE_EXPENSE(FormID, FormPK, LevelID, e);
                        AfterExecProc(FormID, LevelID, e, "退承辦人動作已完成。",
                                       true, SysModule.SignFlowAbsoluteUri + "Todo", "執行退承辦人已完成，現在畫面即將轉頁至待辦事項單元。");
                    }
                    catch (Exception ex)
                    {
                        MessagePanel1.Show(ex.Message, MessagePanelIcon.Error1);
                    }
                    return;
                }

                //建立將寫入 Log 的物件
                DataTable dtLog = SysTable.sfwRecDtlLog.EmptyTable;
                DataRow drLog = dtLog.NewRow();
                CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.FormID, FormID);
                CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.FormPK, FormPK);
                CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.LevelID, LevelID);
                CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.SerialNo, SysModule.GetMAXLogSerialNo(FormID, FormPK));
                CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ActID, e.ActID);
                CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ActName, e.ActName);
                CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.DispBtnText, e.DispBtnText);
                // Logged with statistics flag "0", as in the previous-level action.
                CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.IsComputingActionStat, "0");

                DateTime dtime = DateTime.Parse(DateTime.Now.ToShortDateString());

                CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ExecDate, dtime);
                CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ExecuteDTime, DateTime.Now);
                CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ExecUserNo, SysSessions.default_UserSysNo);
                CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ExecUserName, SysSessions.default_UserName);
                CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.Memo, txtMemo.Text);
                CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ExecPersonNo, SysSessions.login_UserSysNo);
                CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ExecPersonName, SysSessions.login_UserName);
                CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ExecPersonDTime, DateTime.Now);
                CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.IP, Request.UserHostAddress);
                dtLog.Rows.Add(drLog);

                //建立到達各關卡的物件
                DataTable dt2 = SysTable.sfwRecDtl.GetDataTable(FormID, FormPK);

                using (TransactionScope ts = new TransactionScope())
                {
                    try
                    {
                        SysOperation.EXEC_PROC_BACK_TO_APPLICANT(dt1, dt2, dtLog);
                        AfterExecProc(FormID, LevelID, e, "退承辦人動作已完成。", true,
                        SysModule.SignFlowAbsoluteUri + "Todo", "執行退承辦人已完成，現在畫面即將轉頁至待辦事項單元。");

                        ts.Complete();
                    }
                    catch (Exception ex)
                    {
                        MessagePanel1.Show(ex.Message, MessagePanelIcon.Error1);
                        return;
                    }
                }
            }
        }
        #endregion

        #region 退給經辦人（僅應付帳款使用而已）
        /// <summary>
        /// Undoes a SubPayable form. It writes a log row and deletes the header, every detail row
        /// and the sfwRecTop row, then executes pScript, built from INSERT ... SELECT and DELETE
        /// text against sfwConfirmableBak. All writes share one SqlConnection and SqlTransaction,
        /// committed after the last one. An exception is rethrown, and the uncommitted transaction
        /// is rolled back when the connection is disposed.
        /// </summary>
        protected void EXEC_PROC_BACK_TO_APPLICANT_FOR_PRE_EXPENSE(string FormID, string FormPK, string LevelID, OnActionButtonClickEventArgs e)
        {
            DataTable dtRecMain = SysTable.sfwRecMain.GetDataRow(FormID, FormPK);
            DataRow dr = dtRecMain.Rows[0];

            DataTable dtLog = SysTable.sfwRecDtlLog.EmptyTable;
            DataRow drLog = dtLog.NewRow();
            CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.FormID, FormID);
            CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.FormPK, FormPK);
            CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.LevelID, LevelID);
            CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.SerialNo, SysModule.GetMAXLogSerialNo(FormID, FormPK));
            CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ActID, e.ActID);
            CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ActName, e.ActName);
            CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.DispBtnText, e.DispBtnText);
            CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.IsComputingActionStat, "0");

            DateTime dtime = DateTime.Parse(DateTime.Now.ToShortDateString());

            CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ExecDate, dtime);
            CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ExecuteDTime, DateTime.Now);
            CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ExecUserNo, SysSessions.default_UserSysNo);
            CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ExecUserName, SysSessions.default_UserName);
            CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.Memo, txtMemo.Text);
            CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ExecPersonNo, SysSessions.login_UserSysNo);
            CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ExecPersonName, SysSessions.login_UserName);
            CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ExecPersonDTime, DateTime.Now);
            CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.IP, Request.UserHostAddress);
            dtLog.Rows.Add(drLog);

            DataTable dtRecDtl = SysTable.sfwRecDtl.GetDataTable(FormID, FormPK);

            SQLScript pScript = new SQLScript();
            // Finds the case recorded in the backup rows for this form. The query must return a
            // row, and CaseID must parse as an int, or the method throws before any write.
            pScript.SQL = "SELECT CaseID FROM sfwConfirmableBak WHERE NewFormID = @NewFormID AND NewFormPK = @NewFormPK";

            DBParam pParam = new DBParam();
            pParam.Add("@NewFormID", FormID);
            pParam.Add("@NewFormPK", FormPK);
            DataTable dtCaseID = CtrlDB.ExecQuery(pScript, pParam);

            int CaseID = int.Parse(dtCaseID.Rows[0]["CaseID"].ToString());

            // The sfwRecTop row is looked up by that case id, the 始辦中 status and the form keys;
            // Rows[0] needs it to exist.
            DataTable dt = SysTable.sfwRecTop.GetDataRow(CaseID, (short)CaseStatus.始辦中, FormID, FormPK);
            DataRow dr1 = dt.Rows[0];

            // Clear empties both objects so the second script starts fresh; the three parameters
            // are then added again, @CaseID first.
            pScript.Clear();
            pParam.Clear();

            // SQL is assigned piece by piece with the INSERT ... SELECT text and then the DELETE
            // text; whatever text it holds is executed by ExecNonQuery below with the same
            // parameters.
            pScript.SQL = "INSERT INTO sfwConfirmable";
            pScript.SQL = "SELECT CaseID";
            pScript.SQL = ",FormID";
            pScript.SQL = ",FormPK";
            pScript.SQL = ",WorkUserNo";
            pScript.SQL = ",WorkUserName";
            pScript.SQL = ",FormNumber";
            pScript.SQL = ",Descript";
            pScript.SQL = ",Memo";
            pScript.SQL = ",CreateDTime";
            pScript.SQL = ",CreateUserNo";
            pScript.SQL = ",CreateUserName";
            pScript.SQL = "FROM sfwConfirmableBak";
            pScript.SQL = "WHERE CaseID = @CaseID";
            pScript.SQL = "AND NewFormID = @NewFormID";
            pScript.SQL = "AND NewFormPK = @NewFormPK";

            pScript.SQL = "DELETE FROM sfwConfirmableBak";
            pScript.SQL = "WHERE CaseID = @CaseID";
            pScript.SQL = "AND NewFormID = @NewFormID";
            pScript.SQL = "AND NewFormPK = @NewFormPK";
            pParam.Add("@CaseID", CaseID);
            pParam.Add("@NewFormID", FormID);
            pParam.Add("@NewFormPK", FormPK);

            // The connection from CtrlDB.DefaultSqlConnection is disposed by using, which also
            // ends a transaction that never reached Commit.
            using (SqlConnection conn = CtrlDB.DefaultSqlConnection)
            {
                //Open the connection
                conn.Open();

                SqlTransaction myTrans = conn.BeginTransaction();

                try
                {
                    //Insert RecDtlLog
                    DataRow dr2 = dtLog.Rows[0];
                    SysTable.sfwRecDtlLog.Insert(ref dr2, ref myTrans);

                    //Delete RecMain
                    DataRow dr5 = dtRecMain.Rows[0];
                    SysTable.sfwRecMain.Delete(ref dr5, ref myTrans);

                    //Delete RecDtl
                    foreach (DataRow dr3 in dtRecDtl.Rows)
                    {
                        DataRow dr4 = dr3;
                        SysTable.sfwRecDtl.Delete(ref dr4, ref myTrans);
                    }

                    //Delete sfwRecTop
                    SysTable.sfwRecTop.Delete(ref dr1, ref myTrans);

                    // The script runs on the same transaction, so its rows and the deletions
                    // commit or fail together.
                    CtrlDB.ExecNonQuery(pScript, pParam, ref myTrans);

                    //Commit transaction
                    myTrans.Commit();
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }
        #endregion

        #region 決行 EXEC_PROC_DECIDE
        /// <summary>
        /// Records the final decision. On top of the three usual guards, the header must be on the
        /// form's last level. Once CollectProcDecide succeeds, it logs the step as counted in
        /// statistics and marks the header submitted and decided. It saves these with the follow-up
        /// pages in one transaction and then mails the payment contacts chosen by form type.
        /// </summary>
        protected void EXEC_PROC_DECIDE(string FormID, string FormPK, string LevelID, OnActionButtonClickEventArgs e)
        {
            //檢查關卡是否可執行這個動作
            DataTable dt1 = SysTable.sfwRecMain.GetDataRow(FormID, FormPK);
            DataRow dr = dt1.Rows[0];

            if (!CtrlDataRow.GetVal(ref dr, sfwRecMain.CurrentLevelID).Equals(LevelID))
                MessagePanel1.Show("您沒有權限操作此單據。", MessagePanelIcon.Infomation2);
            else if (CtrlDataRow.GetVal(ref dr, sfwRecMain.DecisionStatus).Equals("1"))
                MessagePanel1.Show("此單據已決行，不可執行" + e.DispBtnText, MessagePanelIcon.Infomation2);
            else if (CtrlDataRow.GetVal(ref dr, sfwRecMain.SubmitStatus).Equals("1"))
                MessagePanel1.Show("此單據已完成流程，不可執行" + e.DispBtnText, MessagePanelIcon.Infomation2);
            else if (SysModule.GetIsEqualToLastLevelID(FormID, FormPK) == false)
                MessagePanel1.Show("此單據尚未執行到最後一關，不可執行決行。", MessagePanelIcon.Infomation2);
            else
            {
                FormInfo pForm = new FormInfo();
                pForm.FormID = FormID;
                pForm.FormPK = FormPK;
                pForm.LevelID = LevelID;
                pForm.ActID = e.ActID;
                pForm.ActName = e.ActName;
                pForm.DispBtnText = e.DispBtnText;
                // A blank memo is replaced by the default decision text.
                pForm.Memo = (txtMemo.Text.Trim().Length > 0) ? txtMemo.Text : "決行此案件";

                string strErrorMessage;
                // CollectProcDecide returns the rows to update; a non-empty error message stops
                // the action before any write.
                DataTable dtSendDataByUpdate = SysTableCollect.CollectProcDecide(pForm, out strErrorMessage);

                if (strErrorMessage.Length > 0)
                    MessagePanel1.Show(strErrorMessage, MessagePanelIcon.Infomation2);
                else
                {
                    #region

                    //建立將寫入 Log 的物件
                    DataTable dtLog = SysTable.sfwRecDtlLog.EmptyTable;
                    DataRow drLog = dtLog.NewRow();
                    CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.FormID, FormID);
                    CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.FormPK, FormPK);
                    CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.LevelID, LevelID);
                    CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.SerialNo, SysModule.GetMAXLogSerialNo(FormID, FormPK));
                    CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ActID, e.ActID);
                    CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ActName, e.ActName);
                    CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.DispBtnText, e.DispBtnText);
                    // "1" counts this decision in action statistics, unlike the "0" used by the
                    // back actions.
                    CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.IsComputingActionStat, "1");

                    DateTime dtime = DateTime.Parse(DateTime.Now.ToShortDateString());

                    CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ExecDate, dtime);
                    CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ExecuteDTime, DateTime.Now);
                    CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ExecUserNo, SysSessions.default_UserSysNo);
                    CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ExecUserName, SysSessions.default_UserName);
                    CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.Memo, txtMemo.Text);
                    CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ExecPersonNo, SysSessions.login_UserSysNo);
                    CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ExecPersonName, SysSessions.login_UserName);
                    CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ExecPersonDTime, DateTime.Now);
                    CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.IP, Request.UserHostAddress);
                    dtLog.Rows.Add(drLog);

                    #region 2011/01/25 出納結報

                    //更新單頭的完成狀態
                    CtrlDataRow.SetVal(ref dr, sfwRecMain.SubmitStatus, "1");

                    //更新單頭的最後處理單位
                    CtrlDataRow.SetVal(ref dr, sfwRecMain.LastModifyDTime, System.DateTime.Now);
                    CtrlDataRow.SetVal(ref dr, sfwRecMain.LastModifyUserNo, SysSessions.default_UserSysNo);
                    CtrlDataRow.SetVal(ref dr, sfwRecMain.LastModifyUserName, SysSessions.default_UserName);
                    // LastLogMemo and DecisionMemo get the fixed text meaning "this field is not
                    // used"; the user's memo goes only to the log row.
                    CtrlDataRow.SetVal(ref dr, sfwRecMain.LastLogMemo, "此欄位不使用");
                    CtrlDataRow.SetVal(ref dr, sfwRecMain.DecisionStatus, "1");
                    // DecisionDate is today at midnight; DecisionDTime is the full current time.
                    CtrlDataRow.SetVal(ref dr, sfwRecMain.DecisionDate, DateTime.Parse(System.DateTime.Now.ToShortDateString()));
                    CtrlDataRow.SetVal(ref dr, sfwRecMain.DecisionDTime, System.DateTime.Now);
                    CtrlDataRow.SetVal(ref dr, sfwRecMain.DecisionUserNo, SysSessions.default_UserSysNo);
                    CtrlDataRow.SetVal(ref dr, sfwRecMain.DecisionUserName, SysSessions.default_UserName);
                    CtrlDataRow.SetVal(ref dr, sfwRecMain.DecisionMemo, "此欄位不使用");

                    #endregion

                    // The save and the follow-up pages share one scope; Complete is reached only
                    // if both succeed.
                    using (TransactionScope ts = new TransactionScope())
                    {
                        try
                        {
                            SysOperation.EXEC_PROC_DECIDE(dt1, dtSendDataByUpdate, dtLog);

                            AfterExecProc(FormID, LevelID, e, "決行動作已完成。", true,
                            SysModule.SignFlowAbsoluteUri + "Todo", "執行決行已完成，現在畫面即將轉頁至待辦事項單元。");

                            ts.Complete();
                        }
                        catch (Exception ex)
                        {
                            MessagePanel1.Show(ex.Message, MessagePanelIcon.Error1);
                            return;
                        }
                    }
                    #endregion

                    #region 增加送至下一關代辦通知信件

                    // SubmitStatus was set to "1" above, so this passes once the scope has
                    // completed. Deciding ends the flow, so no next-level users are mailed.
                    if (CtrlDataRow.GetVal(ref dr, sfwRecMain.SubmitStatus).Equals("1"))
                    {
                        //通知到該單位負責付款的人
                        if ((FormID == SignFlowForm.Payment0.ToString()) ||
                            (FormID == SignFlowForm.Payment1.ToString()) ||
                            (FormID == SignFlowForm.Payment2.ToString()) ||
                            (FormID == SignFlowForm.Payment3.ToString()) ||
                            (FormID == SignFlowForm.Advance.ToString()))
                        {
                            Int32 PaySubCode = Int32.Parse(CtrlDataRow.GetVal(ref dr, sfwRecMain.CreateUnitNo));
                            string CreateUserName = CtrlDataRow.GetVal(ref dr, sfwRecMain.CreateUserName);
                            string PayCode = SysModule.GetPayCode(PaySubCode);
                            string PayEMail = SysModule.GetPayEMail(PayCode);

                            if (PayEMail.Trim().Length > 0)
                            {
                                List<MailAddress> Receiver = new List<MailAddress>();

                                Receiver.Add(new MailAddress(PayEMail, CreateUserName));

                                // LevelID is the deciding level, so SendMail reads that level's
                                // detail row.
                                SendMail(FormID, FormPK, LevelID, Receiver);
                            }
                        }
                        else if (FormID == SignFlowForm.SubPayable.ToString())
                        {
                            Dictionary<string, string> PayableUsers = SysModule.GetPayableUsers();

                            List<MailAddress> Receiver = new List<MailAddress>();

                            foreach (KeyValuePair<string, string> pair in PayableUsers)
                            {
                                string PayCode = pair.Key;
                                string PayName = pair.Value;

                                string PayEMail = SysModule.GetPayEMail(PayCode);

                                if (!string.IsNullOrEmpty(PayEMail))
                                    Receiver.Add(new MailAddress(PayEMail, PayName));
                            }

                            SendMail(FormID, FormPK, LevelID, Receiver);
                        }
                        #region 出納結報
                        else if (FormID == SignFlowForm.Expense.ToString())
                        {
                            //通知到該單位負責付款的人
                            Int32 PaySubCode = Int32.Parse(CtrlDataRow.GetVal(ref dr, sfwRecMain.CreateUnitNo));
                            string CreateUserName = CtrlDataRow.GetVal(ref dr, sfwRecMain.CreateUserName);
                            string PayCode = SysModule.GetPayCode(PaySubCode);
                            string PayEMail = SysModule.GetPayEMail(PayCode);

                            if (PayEMail.Trim().Length > 0)
                            {
                                List<MailAddress> Receiver = new List<MailAddress>();

                                Receiver.Add(new MailAddress(PayEMail, CreateUserName));

                                SendMail(FormID, FormPK, LevelID, Receiver);
                            }
                        }
                        #endregion
                    }
                    #endregion
                }
            }
        }
        #endregion

        #region 代為決行 EXEC_PROC_REPLACE_DECIDE
        /// <summary>
        /// Decides on behalf of the remaining levels. After the three usual guards, it lists every
        /// level of the form from the header's current level onward and writes one log row and one
        /// detail row for each. It then moves the header to the last level and marks it submitted
        /// and decided, all in one transaction. This action sends no mail.
        /// </summary>
        protected void EXEC_PROC_REPLACE_DECIDE(string FormID, string FormPK, string LevelID, OnActionButtonClickEventArgs e)
        {
            //檢查關卡是否可執行這個動作
            DataTable dt1 = SysTable.sfwRecMain.GetDataRow(FormID, FormPK);
            DataRow dr = dt1.Rows[0];

            if (!CtrlDataRow.GetVal(ref dr, sfwRecMain.CurrentLevelID).Equals(LevelID))
                MessagePanel1.Show("您沒有權限操作此單據。", MessagePanelIcon.Infomation2);
            else if (CtrlDataRow.GetVal(ref dr, sfwRecMain.DecisionStatus).Equals("1"))
                MessagePanel1.Show("此單據已決行，不可執行" + e.DispBtnText, MessagePanelIcon.Infomation2);
            else if (CtrlDataRow.GetVal(ref dr, sfwRecMain.SubmitStatus).Equals("1"))
                MessagePanel1.Show("此單據已完成流程，不可執行" + e.DispBtnText, MessagePanelIcon.Infomation2);
            else
            {
                // Levels are selected with LevelID >= the header's CurrentLevelID, as the database
                // compares them, and ordered by LevelID. The list therefore runs from the current
                // level to the end of the flow.
                SQLScript script = new SQLScript();
                script.SQL = "SELECT LevelID FROM sfwLevel";
                script.SQL = "WHERE FormID = @FormID";
                script.SQL = "AND LevelID >= (SELECT CurrentLevelID ";
                script.SQL = "\tFROM sfwRecMain";
                script.SQL = "\tWHERE FormID = @FormID";
                script.SQL = "\tAnd FormPK = @FormPK";
                script.SQL = ")";
                script.SQL = "ORDER BY LevelID";

                DBParam param = new DBParam();
                param.Add("@FormID", FormID);
                param.Add("@FormPK", FormPK);

                DataTable dtLevel = CtrlDB.ExecQuery(script, param);

                // An empty result shows a message through WebMsgFun and writes nothing.
                if (dtLevel.Rows.Count > 0)
                {
                    #region
                    //建立將寫入 Log 的物件
                    DataTable dtLogByUpdate = SysTable.sfwRecDtlLog.EmptyTable;

                    //取得 決行關卡的代號
                    string LastLevelID = SysModule.GetLastLevelID(FormID);

                    //取得現在的日期
                    DateTime dtnow = DateTime.Now;
                    // One time and one date are reused for every row, so all entries of this
                    // action match; ExecPersonDTime in the log rows still takes a fresh
                    // DateTime.Now.
                    DateTime ExecDate = DateTime.Parse(dtnow.ToShortDateString());
                    string IP = Request.UserHostAddress;
                    // SerialNo starts at GetMAXLogSerialNo and goes up by one after each log row.
                    // Example: it returns 7 and the levels are 30, 40, 50, so the rows get 7, 8
                    // and 9.
                    Int16 SerialNo = SysModule.GetMAXLogSerialNo(FormID, FormPK);

                    foreach (DataRow dtrow in dtLevel.Rows)
                    {
                        #region
                        //取得某個（下一）關卡的編號
                        string PreviousLevelID = dtrow["LevelID"].ToString();

                        //設定 LOG 內容
                        DataRow drLog = dtLogByUpdate.NewRow();
                        CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.FormID, FormID);
                        CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.FormPK, FormPK);
                        CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.LevelID, PreviousLevelID);
                        CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.SerialNo, SerialNo); SerialNo++;
                        CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ActID, e.ActID);
                        CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ActName, e.ActName);
                        CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.DispBtnText, e.DispBtnText);

                        CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ExecPersonNo, SysSessions.login_UserSysNo);
                        CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ExecPersonName, SysSessions.login_UserName);
                        CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ExecPersonDTime, DateTime.Now);
                        CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.IP, IP);

                        // The current level is tested first, so it gets flag "1" and the user's
                        // memo even when it is also the last level. The last level and every other
                        // level both get flag "0" and the handed-over memo. Example with current
                        // 30 and last 50: 30 gets "1", while 40 and 50 get "0".
                        if (PreviousLevelID == LevelID)
                        {
                            CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.IsComputingActionStat, "1");
                            CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ExecDate, ExecDate);
                            CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ExecuteDTime, dtnow);
                            CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ExecUserNo, SysSessions.default_UserSysNo);
                            CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ExecUserName, SysSessions.default_UserName);
                            CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.Memo, txtMemo.Text);
                        }
                        else if (PreviousLevelID == LastLevelID)
                        {
                            CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.IsComputingActionStat, "0");
                            CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ExecDate, ExecDate);
                            CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ExecuteDTime, dtnow);
                            CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ExecUserNo, SysSessions.default_UserSysNo);
                            CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ExecUserName, SysSessions.default_UserName);
                            // The memo names the session's default user as the one who decided on
                            // the level's behalf.
                            CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.Memo, "已交由" + SysSessions.default_UserName + "代為決行");
                        }
                        else
                        {
                            CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.IsComputingActionStat, "0");
                            CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ExecDate, ExecDate);
                            CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ExecuteDTime, dtnow);
                            CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ExecUserNo, SysSessions.default_UserSysNo);
                            CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.ExecUserName, SysSessions.default_UserName);
                            CtrlDataRow.SetVal(ref drLog, sfwRecDtlLog.Memo, "已交由" + SysSessions.default_UserName + "代為決行");
                        }

                        dtLogByUpdate.Rows.Add(drLog);
                        #endregion
                    }

                    //建立到達各關卡的物件
                    DataTable dtRecDtl = SysTable.sfwRecDtl.EmptyTable;
                    foreach (DataRow dtrow in dtLevel.Rows)
                    {
                        #region
                        //取得某個（下一）關卡的編號
                        string PreviousLevelID = dtrow["LevelID"].ToString();

                        //設定 DTL 內容
                        DataRow drDtl = dtRecDtl.NewRow();
                        CtrlDataRow.SetVal(ref drDtl, sfwRecDtl.FormID, FormID);
                        CtrlDataRow.SetVal(ref drDtl, sfwRecDtl.FormPK, FormPK);
                        CtrlDataRow.SetVal(ref drDtl, sfwRecDtl.LevelID, PreviousLevelID);
                        CtrlDataRow.SetVal(ref drDtl, sfwRecDtl.ActID, e.ActID);
                        CtrlDataRow.SetVal(ref drDtl, sfwRecDtl.ActName, e.ActName);
                        CtrlDataRow.SetVal(ref drDtl, sfwRecDtl.DispBtnText, e.DispBtnText);
                        CtrlDataRow.SetVal(ref drDtl, sfwRecDtl.ExecPersonNo, SysSessions.login_UserSysNo);
                        CtrlDataRow.SetVal(ref drDtl, sfwRecDtl.ExecPersonName, SysSessions.login_UserName);
                        CtrlDataRow.SetVal(ref drDtl, sfwRecDtl.ExecPersonDTime, dtnow);
                        CtrlDataRow.SetVal(ref drDtl, sfwRecDtl.IP, IP);

                        if (PreviousLevelID == LevelID)
                        {
                            CtrlDataRow.SetVal(ref drDtl, sfwRecDtl.IsComputingActionStat, "1");
                            CtrlDataRow.SetVal(ref drDtl, sfwRecDtl.ExecDate, ExecDate);
                            CtrlDataRow.SetVal(ref drDtl, sfwRecDtl.ExecuteDTime, dtnow);
                            CtrlDataRow.SetVal(ref drDtl, sfwRecDtl.ExecUserNo, SysSessions.default_UserSysNo);
                            CtrlDataRow.SetVal(ref drDtl, sfwRecDtl.ExecUserName, SysSessions.default_UserName);
                            CtrlDataRow.SetVal(ref drDtl, sfwRecDtl.Memo, txtMemo.Text);
                        }
                        else if (PreviousLevelID == LastLevelID)
                        {
                            CtrlDataRow.SetVal(ref drDtl, sfwRecDtl.IsComputingActionStat, "0");
                            CtrlDataRow.SetVal(ref drDtl, sfwRecDtl.ExecDate, ExecDate);
                            CtrlDataRow.SetVal(ref drDtl, sfwRecDtl.ExecuteDTime, dtnow);
                            CtrlDataRow.SetVal(ref drDtl, sfwRecDtl.ExecUserNo, SysSessions.default_UserSysNo);
                            CtrlDataRow.SetVal(ref drDtl, sfwRecDtl.ExecUserName, SysSessions.default_UserName);
                            CtrlDataRow.SetVal(ref drDtl, sfwRecDtl.Memo, "已交由" + SysSessions.default_UserName + "代為決行");
                        }
                        else
                        {
                            CtrlDataRow.SetVal(ref drDtl, sfwRecDtl.IsComputingActionStat, "0");
                            CtrlDataRow.SetVal(ref drDtl, sfwRecDtl.ExecDate, ExecDate);
                            CtrlDataRow.SetVal(ref drDtl, sfwRecDtl.ExecuteDTime, dtnow);
                            CtrlDataRow.SetVal(ref drDtl, sfwRecDtl.ExecUserNo, SysSessions.default_UserSysNo);
                            CtrlDataRow.SetVal(ref drDtl, sfwRecDtl.ExecUserName, SysSessions.default_UserName);
                            CtrlDataRow.SetVal(ref drDtl, sfwRecDtl.Memo, "已交由" + SysSessions.default_UserName + "代為決行");
                        }

                        dtRecDtl.Rows.Add(drDtl);
                        #endregion
                    }

                    //現在所在的關卡
                    CtrlDataRow.SetVal(ref dr, sfwRecMain.CurrentLevelID, LastLevelID);
                    CtrlDataRow.SetVal(ref dr, sfwRecMain.SubmitStatus, "1");
                    CtrlDataRow.SetVal(ref dr, sfwRecMain.LastModifyDTime, dtnow);
                    CtrlDataRow.SetVal(ref dr, sfwRecMain.LastModifyUserNo, SysSessions.default_UserSysNo);
                    CtrlDataRow.SetVal(ref dr, sfwRecMain.LastModifyUserName, SysSessions.default_UserName);

                    CtrlDataRow.SetVal(ref dr, sfwRecMain.DecisionStatus, "1");
                    CtrlDataRow.SetVal(ref dr, sfwRecMain.DecisionDate, ExecDate);
                    CtrlDataRow.SetVal(ref dr, sfwRecMain.DecisionDTime, dtnow);
                    CtrlDataRow.SetVal(ref dr, sfwRecMain.DecisionUserNo, SysSessions.default_UserSysNo);
                    CtrlDataRow.SetVal(ref dr, sfwRecMain.DecisionUserName, SysSessions.default_UserName);

                    using (TransactionScope ts = new TransactionScope())
                    {
                        try
                        {
                            // dt1 holds the changed header row and is handed to SysOperation with
                            // the new detail and log rows.
                            SysOperation.EXEC_PROC_REPLACE_DECIDE(dt1, dtRecDtl, dtLogByUpdate);

                            AfterExecProc(FormID, LevelID, e, "代為決行動作已完成。", true,
                            SysModule.SignFlowAbsoluteUri + "Done",
                            "執行代為決行已完成，現在畫面即將轉頁至經辦事項單元。");

                            ts.Complete();
                        }
                        catch (Exception ex)
                        {
                            MessagePanel1.Show(ex.Message, MessagePanelIcon.Error1);
                            return;
                        }
                    }
                    #endregion
                }
                else
                {
                    // Shown through WebMsgFun rather than MessagePanel1; no data is changed.
                    ToolsFun.WebMsgFun.Show("找不到代為決行人員設定。");
                }
            }
        }
        #endregion

        #region EXEC_PROC_SENDING
        /// <summary>
        /// Sends the form on from LevelID. It follows the same steps as EXEC_PROC_APPROVE, but
        /// collects data with CollectProcSending, saves through SysOperation.EXEC_PROC_SENDING and
        /// redirects to Done/. Mail goes out only when this was the last level; an intermediate
        /// send notifies no one.
        /// </summary>
        protected void EXEC_PROC_SENDING(string FormID, string FormPK, string LevelID, OnActionButtonClickEventArgs e)
        {
            FormInfo pForm = new FormInfo();
            pForm.FormID = FormID;
            pForm.FormPK = FormPK;
            pForm.LevelID = LevelID;
            pForm.ActID = e.ActID;
            pForm.ActName = e.ActName;
            pForm.DispBtnText = e.DispBtnText;
            pForm.PassDate = DateTime.Parse(DateTime.Now.ToShortDateString());
            pForm.Memo = (txtMemo.Text.Trim().Length > 0) ? txtMemo.Text : "同意此案件";

            string strErrorMessage;
            DataTable dtSendData = SysTableCollect.CollectProcSending(pForm, out strErrorMessage);

            if (strErrorMessage.Length > 0)
                MessagePanel1.Show(strErrorMessage, MessagePanelIcon.Infomation2);
            else
            {
                #region
                DataTable dtRecMain = SysTable.sfwRecMain.GetDataRow(FormID, FormPK);
                DataRow dr = dtRecMain.Rows[0];

                //判斷單據目前所在的關卡是否已被別人送出
                //取得下一關卡的編號
                string NextLevelID = SysModule.GetNextLevelID(FormID, LevelID);
                if (NextLevelID.Length > 0)
                {
                    if (CtrlDataRow.GetVal(ref dr, sfwRecMain.CurrentLevelID).Equals(NextLevelID))
                    {
                        MessagePanel1.Show("此表單已經被送出了。", MessagePanelIcon.Infomation2);

                        url.Value = SysModule.SignFlowAbsoluteUri + "Done/";
                        isredirect.Value = "1";
                        redirectmsg.Value = "此表單已經被送出了，現在畫面即將轉頁至經辦事項單元。";

                        return;
                    }

                    //更新下一關關卡代號
                    CtrlDataRow.SetVal(ref dr, sfwRecMain.CurrentLevelID, NextLevelID);
                    CtrlDataRow.SetVal(ref dr, sfwRecMain.LastModifyDTime, DateTime.Now);
                    CtrlDataRow.SetVal(ref dr, sfwRecMain.LastModifyUserNo, SysSessions.default_UserSysNo);
                    CtrlDataRow.SetVal(ref dr, sfwRecMain.LastModifyUserName, SysSessions.default_UserName);
                    CtrlDataRow.SetVal(ref dr, sfwRecMain.LastLogMemo, txtMemo.Text);
                }
                else
                {
                    // At the last level, sending completes the form: it is marked submitted and
                    // decided with today's date, the time and the default user.
                    CtrlDataRow.SetVal(ref dr, sfwRecMain.SubmitStatus, "1");
                    CtrlDataRow.SetVal(ref dr, sfwRecMain.DecisionStatus, "1");

                    CtrlDataRow.SetVal(ref dr, sfwRecMain.DecisionDate, DateTime.Today);
                    CtrlDataRow.SetVal(ref dr, sfwRecMain.DecisionDTime, DateTime.Now);
                    CtrlDataRow.SetVal(ref dr, sfwRecMain.DecisionUserNo, SysSessions.default_UserSysNo);
                    CtrlDataRow.SetVal(ref dr, sfwRecMain.DecisionUserName, SysSessions.default_UserName);
                }

                using (TransactionScope ts = new TransactionScope())
                {
                    try
                    {
                        // The save and the follow-up pages share one scope; a failure shows the
                        // error and returns before any mail.
                        SysOperation.EXEC_PROC_SENDING(dtRecMain, dtSendData);
                        AfterExecProc(FormID, LevelID, e, "單據派送完成。", true,
                        SysModule.SignFlowAbsoluteUri + "Done/", "執行單據派送完成，現在畫面即將轉頁至經辦事項單元。");

                        ts.Complete();
                    }
                    catch (Exception ex)
                    {
                        MessagePanel1.Show(ex.Message, MessagePanelIcon.Error1);
                        return;
                    }
                }
                #endregion

                #region 增加送至下一關代辦通知信件
                // Notifications follow the approve action's payment, SubPayable and Expense rules,
                // and are sent only for a form completed by this send.
                if (NextLevelID.Length == 0)
                {
                    if (CtrlDataRow.GetVal(ref dr, sfwRecMain.SubmitStatus).Equals("1"))
                    {
                        //通知到該單位負責付款的人
                        if ((FormID == SignFlowForm.Payment0.ToString()) ||
                            (FormID == SignFlowForm.Payment1.ToString()) ||
                            (FormID == SignFlowForm.Payment2.ToString()) ||
                            (FormID == SignFlowForm.Payment3.ToString()) ||
                            (FormID == SignFlowForm.Advance.ToString()))
                        {
                            Int32 PaySubCode = Int32.Parse(CtrlDataRow.GetVal(ref dr, sfwRecMain.CreateUnitNo));
                            string CreateUserName = CtrlDataRow.GetVal(ref dr, sfwRecMain.CreateUserName);
                            string PayCode = SysModule.GetPayCode(PaySubCode);
                            string PayEMail = SysModule.GetPayEMail(PayCode);

                            if (PayEMail.Trim().Length > 0)
                            {
                                List<MailAddress> Receiver = new List<MailAddress>();

                                Receiver.Add(new MailAddress(PayEMail, CreateUserName));

                                SendMail(FormID, FormPK, LevelID, Receiver);
                            }
                        }
                        else if (FormID == SignFlowForm.SubPayable.ToString())
                        {
                            Dictionary<string, string> PayableUsers = SysModule.GetPayableUsers();

                            List<MailAddress> Receiver = new List<MailAddress>();

                            foreach (KeyValuePair<string, string> pair in PayableUsers)
                            {
                                string PayCode = pair.Key;
                                string PayName = pair.Value;

                                string PayEMail = SysModule.GetPayEMail(PayCode);

                                // Blank addresses are skipped using Trim, where the approve path
                                // uses IsNullOrEmpty.
                                if (PayEMail.Trim().Length > 0)
                                    Receiver.Add(new MailAddress(PayEMail, PayName));
                            }

                            SendMail(FormID, FormPK, LevelID, Receiver);
                        }
                        #region 出納結報
                        else if (FormID == SignFlowForm.Expense.ToString())
                        {
                            //通知到該單位負責付款的人
                            Int32 PaySubCode = Int32.Parse(CtrlDataRow.GetVal(ref dr, sfwRecMain.CreateUnitNo));
                            string CreateUserName = CtrlDataRow.GetVal(ref dr, sfwRecMain.CreateUserName);
                            string PayCode = SysModule.GetPayCode(PaySubCode);
                            string PayEMail = SysModule.GetPayEMail(PayCode);

                            if (PayEMail.Trim().Length > 0)
                            {
                                List<MailAddress> Receiver = new List<MailAddress>();

                                Receiver.Add(new MailAddress(PayEMail, CreateUserName));

                                SendMail(FormID, FormPK, LevelID, Receiver);
                            }
                        }
                        #endregion
                    }
                }
                #endregion
            }
        }
        #endregion
        #endregion
    }
}
