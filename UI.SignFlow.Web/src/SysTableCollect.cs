/*
 * Builds the sfwRecDtl row that records one user's action at a form level, for approve, send and
 * decide. Each method reads the existing detail rows for the form, record key and level. If there
 * are none, it appends a new filled row to the returned table; otherwise it returns the table as
 * read and may set message to say the action was already taken. Saving the table is left to the
 * caller, which can use a non-empty message to stop a repeat. The new-row branch reads session
 * values and HttpContext.Current, so it must run inside a request.
 */
using SELMEREN.SignFlow.DataAccessLayer.ColumnModel;
using SELMEREN.SignFlow.DataAccessLayer.TableModel;
using Sys.BusinessLayer.Info;
using System;
using System.Data;
using System.Web;
using TM.Controller;

namespace UI.SignFlow.Web
{
    public class SysTableCollect
    {
        /// <summary>
        /// 收集紀錄簽核
        /// </summary>
        /// <param name="info"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public static DataTable CollectProcApprove(FormInfo info, out string message)
        {
            // Stays empty whenever a new row is created.
            message = String.Empty;
            //取得簽核紀錄清單
            DataTable dtBase = SysTable.sfwRecDtl.GetDataRow(info.FormID, info.FormPK, info.LevelID);
            DataRow drRecDtl = null;
            // No row yet for this form, record and level, so one is built and marked as passed.
            if (dtBase.Rows.Count == 0)
            {
                //建立新簽核紀錄
                drRecDtl = dtBase.NewRow();
                CtrlDataRow.SetVal(ref drRecDtl, sfwRecDtl.FormID, info.FormID);
                CtrlDataRow.SetVal(ref drRecDtl, sfwRecDtl.FormPK, info.FormPK);
                CtrlDataRow.SetVal(ref drRecDtl, sfwRecDtl.LevelID, info.LevelID);
                CtrlDataRow.SetVal(ref drRecDtl, sfwRecDtl.ActID, info.ActID);
                CtrlDataRow.SetVal(ref drRecDtl, sfwRecDtl.ActName, info.ActName);
                CtrlDataRow.SetVal(ref drRecDtl, sfwRecDtl.DispBtnText, info.DispBtnText);
                // "1" marks the level as approved by this user; CollectProcSending writes "0"
                // instead.
                CtrlDataRow.SetVal(ref drRecDtl, sfwRecDtl.PassFlag, "1");
                // The Pass fields take the default_ session user, while the Create fields below
                // take the login_ session user, so the two can differ.
                CtrlDataRow.SetVal(ref drRecDtl, sfwRecDtl.PassUserSysNo, SysSessions.default_UserSysNo);
                CtrlDataRow.SetVal(ref drRecDtl, sfwRecDtl.PassUserName, SysSessions.default_UserName);
                CtrlDataRow.SetVal(ref drRecDtl, sfwRecDtl.PassDate, info.PassDate);
                // PassDate comes from info, while PassDTime and CreateDTime are stamped with the
                // server clock at collection time.
                CtrlDataRow.SetVal(ref drRecDtl, sfwRecDtl.PassDTime, DateTime.Now);
                CtrlDataRow.SetVal(ref drRecDtl, sfwRecDtl.Memo, info.Memo);
                CtrlDataRow.SetVal(ref drRecDtl, sfwRecDtl.CreateUserSysNo, SysSessions.login_UserSysNo);
                CtrlDataRow.SetVal(ref drRecDtl, sfwRecDtl.CreateUserName, SysSessions.login_UserName);
                CtrlDataRow.SetVal(ref drRecDtl, sfwRecDtl.CreateDTime, DateTime.Now);
                CtrlDataRow.SetVal(ref drRecDtl, sfwRecDtl.CreateIP, HttpContext.Current.Request.UserHostAddress);
                // Added to dtBase so the caller receives it with the table; nothing is written to
                // the database here.
                dtBase.Rows.Add(drRecDtl);
            }
            else
            {
                drRecDtl = dtBase.Rows[0];
                // Only the first existing row is checked; an existing row with any other PassFlag
                // gives no message, and the table comes back unchanged.
                if (CtrlDataRow.GetVal(ref drRecDtl, sfwRecDtl.PassFlag) == "1")
                {
                    message = "您已經同意此表單了。";
                }
            }
            return dtBase;
        }

        /// <summary>
        /// 收集送出簽核資訊
        /// </summary>
        /// <param name="info"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public static DataTable CollectProcSending(FormInfo info, out string message)
        {
            message = String.Empty;
            //取得簽核紀錄清單
            DataTable dtBase = SysTable.sfwRecDtl.GetDataRow(info.FormID, info.FormPK, info.LevelID);
            DataRow drRecDtl = null;
            if (dtBase.Rows.Count == 0)
            {
                //建立新簽核紀錄
                drRecDtl = dtBase.NewRow();
                CtrlDataRow.SetVal(ref drRecDtl, sfwRecDtl.FormID, info.FormID);
                CtrlDataRow.SetVal(ref drRecDtl, sfwRecDtl.FormPK, info.FormPK);
                CtrlDataRow.SetVal(ref drRecDtl, sfwRecDtl.LevelID, info.LevelID);
                CtrlDataRow.SetVal(ref drRecDtl, sfwRecDtl.ActID, info.ActID);
                CtrlDataRow.SetVal(ref drRecDtl, sfwRecDtl.ActName, info.ActName);
                CtrlDataRow.SetVal(ref drRecDtl, sfwRecDtl.DispBtnText, info.DispBtnText);
                // "0" records the form as sent at this level without approving it.
                CtrlDataRow.SetVal(ref drRecDtl, sfwRecDtl.PassFlag, "0");
                CtrlDataRow.SetVal(ref drRecDtl, sfwRecDtl.PassUserSysNo, SysSessions.default_UserSysNo);
                CtrlDataRow.SetVal(ref drRecDtl, sfwRecDtl.PassUserName, SysSessions.default_UserName);
                CtrlDataRow.SetVal(ref drRecDtl, sfwRecDtl.PassDate, info.PassDate);
                CtrlDataRow.SetVal(ref drRecDtl, sfwRecDtl.PassDTime, DateTime.Now);
                CtrlDataRow.SetVal(ref drRecDtl, sfwRecDtl.Memo, info.Memo);
                CtrlDataRow.SetVal(ref drRecDtl, sfwRecDtl.CreateUserSysNo, SysSessions.login_UserSysNo);
                CtrlDataRow.SetVal(ref drRecDtl, sfwRecDtl.CreateUserName, SysSessions.login_UserName);
                CtrlDataRow.SetVal(ref drRecDtl, sfwRecDtl.CreateDTime, DateTime.Now);
                CtrlDataRow.SetVal(ref drRecDtl, sfwRecDtl.CreateIP, HttpContext.Current.Request.UserHostAddress);
                dtBase.Rows.Add(drRecDtl);
            }
            else
            {
                drRecDtl = dtBase.Rows[0];
                // Unlike approve, any existing row at this level counts as already sent, whatever
                // its PassFlag.
                message = "您已經送出此表單了。";
            }
            return dtBase;
        }
        /// <summary>
        /// 收集決行簽核資訊
        /// </summary>
        /// <param name="info"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public static DataTable CollectProcDecide(FormInfo info, out string message)
        {
            message = String.Empty;
            //取得簽核紀錄清單
            DataTable dtBase = SysTable.sfwRecDtl.GetDataRow(info.FormID, info.FormPK, info.LevelID);
            DataRow drRecDtl = null;
            if (dtBase.Rows.Count == 0)
            {
                //建立新簽核紀錄
                drRecDtl = dtBase.NewRow();
                CtrlDataRow.SetVal(ref drRecDtl, sfwRecDtl.FormID, info.FormID);
                CtrlDataRow.SetVal(ref drRecDtl, sfwRecDtl.FormPK, info.FormPK);
                CtrlDataRow.SetVal(ref drRecDtl, sfwRecDtl.LevelID, info.LevelID);
                CtrlDataRow.SetVal(ref drRecDtl, sfwRecDtl.ActID, info.ActID);
                CtrlDataRow.SetVal(ref drRecDtl, sfwRecDtl.ActName, info.ActName);
                CtrlDataRow.SetVal(ref drRecDtl, sfwRecDtl.DispBtnText, info.DispBtnText);
                // Decide marks the row passed with "1", like approve.
                CtrlDataRow.SetVal(ref drRecDtl, sfwRecDtl.PassFlag, "1");
                CtrlDataRow.SetVal(ref drRecDtl, sfwRecDtl.PassUserSysNo, SysSessions.default_UserSysNo);
                CtrlDataRow.SetVal(ref drRecDtl, sfwRecDtl.PassUserName, SysSessions.default_UserName);

                // Formatting the current time as a short date and parsing it back drops the time
                // of day, so an action at 14:35 gets that day at 00:00; info.PassDate is not used
                // here.
                DateTime ExecDate = DateTime.Parse(DateTime.Now.ToShortDateString());
                CtrlDataRow.SetVal(ref drRecDtl, sfwRecDtl.PassDate, ExecDate);
                CtrlDataRow.SetVal(ref drRecDtl, sfwRecDtl.PassDTime, DateTime.Now);
                CtrlDataRow.SetVal(ref drRecDtl, sfwRecDtl.Memo, info.Memo);
                CtrlDataRow.SetVal(ref drRecDtl, sfwRecDtl.CreateUserSysNo, SysSessions.login_UserSysNo);
                CtrlDataRow.SetVal(ref drRecDtl, sfwRecDtl.CreateUserName, SysSessions.login_UserName);
                CtrlDataRow.SetVal(ref drRecDtl, sfwRecDtl.CreateDTime, DateTime.Now);
                CtrlDataRow.SetVal(ref drRecDtl, sfwRecDtl.CreateIP, HttpContext.Current.Request.UserHostAddress);
                dtBase.Rows.Add(drRecDtl);
            }
            else
            {
                drRecDtl = dtBase.Rows[0];
                // Same repeat check and message as approve.
                if (CtrlDataRow.GetVal(ref drRecDtl, sfwRecDtl.PassFlag) == "1") message = "您已經同意此表單了。";
            }
            return dtBase;
        }

    }
}
