/*
 * Replaces the members of one level of one form with a comma-separated list sent by the client,
 * and answers with a small JSON text. The request values f, v, members and kind choose the form,
 * the level, the new user codes and which table and flag group to change. New rows are built first
 * in an empty table copy, and the current rows are read before the connection opens. One
 * transaction then deletes the matching current rows and inserts the new ones. The reply carries
 * success set to 1 after a commit, or error with the exception message.
 */
using System;
using System.Data;
using System.Web;
using System.Data.SqlClient;
using System.Transactions;
using TM.Controller;
using SELMEREN.SignFlow.DataAccessLayer.ColumnModel;
using SysTable = SELMEREN.SignFlow.DataAccessLayer.TableModel.SysTable;

namespace UI.SignFlow.Web.Setting.LevelMember.ashx
{
    /// <summary>
    /// IsReusable is false, so each request gets its own instance and nothing is kept between
    /// requests.
    /// </summary>
    public class Manager : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";

            // Receives exactly one key below, success or error, and its text is the whole response
            // body.
            JSONObject json_result = new JSONObject();

            string formid = context.Request["f"];
            string levelid = context.Request["v"];
            // Each entry is trimmed before it is used, so " A" and "A" give the same user code.
            string[] reqMembers = CtrlString.Split(context.Request["members"], ",");
            // Both stay null unless kind is 1, 2 or 3. The delete and insert blocks below run only
            // for those same kinds, so any other kind commits an empty transaction and the reply
            // carries success.
            DataTable dtBefore = null, dtAfter = null;
            string kind = context.Request["kind"];

            // Kind "1" works on sfwLevelPassUsers. Kinds "2" and "3" share sfwLevelDecideUsers and
            // differ only in the ReplaceFlag value they write ("0" or "1"). For any other kind, both
            // tables stay null and no row is built.
            switch (kind)
            {
                case "1":
                    // The current rows for this form and level are read outside the transaction.
                    // Every one of them is deleted below, so kind 1 replaces the whole pass list.
                    dtBefore = SysTable.sfwLevelPassUsers.GetDataTable(formid, levelid);
                    dtAfter = SysTable.sfwLevelPassUsers.EmptyTable;

                    foreach (string reqMemberCode in reqMembers)
                    {
                        // Entries that are blank after trimming add no row, so an empty members
                        // value leaves the level with no pass users once the save is done.
                        if (reqMemberCode.Trim().Length == 0)
                            continue;

                        DataRow drow = dtAfter.NewRow();

                        CtrlDataRow.SetVal(ref drow, sfwLevelPassUsers.FormID, formid);
                        CtrlDataRow.SetVal(ref drow, sfwLevelPassUsers.LevelID, levelid);
                        CtrlDataRow.SetVal(ref drow, sfwLevelPassUsers.UserID, reqMemberCode.Trim());
                        // Rows in sfwLevelPassUsers are always written with ReplaceFlag "0".
                        CtrlDataRow.SetVal(ref drow, sfwLevelPassUsers.ReplaceFlag, "0");

                        dtAfter.Rows.Add(drow);
                    }
                    break;
                case "2":
                    // Reads the rows of both flag groups for the level; the delete step below then
                    // filters them by ReplaceFlag.
                    dtBefore = SysTable.sfwLevelDecideUsers.GetDataTable(formid, levelid);
                    dtAfter = SysTable.sfwLevelDecideUsers.EmptyTable;

                    foreach (string reqMemberCode in reqMembers)
                    {
                        if (reqMemberCode.Trim().Length == 0)
                            continue;

                        DataRow drow = dtAfter.NewRow();
                        CtrlDataRow.SetVal(ref drow, sfwLevelDecideUsers.FormID, formid);
                        CtrlDataRow.SetVal(ref drow, sfwLevelDecideUsers.LevelID, levelid);
                        CtrlDataRow.SetVal(ref drow, sfwLevelDecideUsers.UserID, reqMemberCode.Trim());
                        // Kind "2" writes ReplaceFlag "0". The delete step below therefore removes
                        // only rows whose flag is not "1", leaving the kind "3" rows untouched.
                        CtrlDataRow.SetVal(ref drow, sfwLevelDecideUsers.ReplaceFlag, "0");
                        dtAfter.Rows.Add(drow);
                    }
                    break;
                case "3":
                    dtBefore = SysTable.sfwLevelDecideUsers.GetDataTable(formid, levelid);
                    dtAfter = SysTable.sfwLevelDecideUsers.EmptyTable;

                    foreach (string reqMemberCode in reqMembers)
                    {
                        if (reqMemberCode.Trim().Length == 0)
                            continue;

                        DataRow drow = dtAfter.NewRow();
                        CtrlDataRow.SetVal(ref drow, sfwLevelDecideUsers.FormID, formid);
                        CtrlDataRow.SetVal(ref drow, sfwLevelDecideUsers.LevelID, levelid);
                        CtrlDataRow.SetVal(ref drow, sfwLevelDecideUsers.UserID, reqMemberCode.Trim());
                        // Kind "3" writes ReplaceFlag "1", the half of sfwLevelDecideUsers that
                        // kind "2" leaves alone.
                        CtrlDataRow.SetVal(ref drow, sfwLevelDecideUsers.ReplaceFlag, "1");
                        dtAfter.Rows.Add(drow);
                    }
                    break;
            }

            // The deletes and inserts share one connection and one transaction, so the commit
            // applies the removal and the new list together.
            using (SqlConnection conn = CtrlDB.DefaultSqlConnection)
            {
                conn.Open();
                SqlTransaction trans = conn.BeginTransaction();
                try
                {
                    #region 執行更新交易
                    if (kind == "1")
                    {
                        // Every existing row is removed before the new rows go in, so a member
                        // that is in both the old and the new list ends as a single row.
                        foreach (DataRow row in dtBefore.Rows)
                        {
                            DataRow drow = row;
                            SysTable.sfwLevelPassUsers.Delete(ref drow, ref trans);
                        }

                        foreach (DataRow row in dtAfter.Rows)
                        {
                            DataRow drow = row;
                            SysTable.sfwLevelPassUsers.Insert(ref drow, ref trans);
                        }
                    }
                    else if(kind=="2")
                    {
                        foreach (DataRow row in dtBefore.Rows)
                        {
                            DataRow drow = row;
                            // The flag is compared with string Equals, so only a value of exactly
                            // "1" escapes deletion here; kind 3 uses the opposite test.
                            if (!CtrlDataRow.GetVal(ref drow, sfwLevelDecideUsers.ReplaceFlag).Equals("1"))
                                SysTable.sfwLevelDecideUsers.Delete(ref drow, ref trans);
                        }

                        foreach (DataRow row in dtAfter.Rows)
                        {
                            DataRow drow = row;
                            SysTable.sfwLevelDecideUsers.Insert(ref drow, ref trans);
                        }
                    }
                    else if (kind == "3")
                    {
                        foreach (DataRow row in dtBefore.Rows)
                        {
                            DataRow drow = row;
                            if (CtrlDataRow.GetVal(ref drow, sfwLevelDecideUsers.ReplaceFlag).Equals("1"))
                                SysTable.sfwLevelDecideUsers.Delete(ref drow, ref trans);
                        }

                        foreach (DataRow row in dtAfter.Rows)
                        {
                            DataRow drow = row;
                            SysTable.sfwLevelDecideUsers.Insert(ref drow, ref trans);
                        }
                    }

                    // The commit is reached only when every delete and insert has succeeded. Any
                    // exception skips both the commit and the success key.
                    trans.Commit();
                    json_result.Add("success", "1");
                    #endregion
                }
                catch (Exception exp)
                {
                    // Only the message text is sent back and no success key is added, so the
                    // client tells the two outcomes apart by which key is present.
                    json_result.Add("error", exp.Message);
                }
            }

            context.Response.Write(json_result.ToString());
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
