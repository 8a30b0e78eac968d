/*
 * Mails a pending-work notice to the employees assigned to the form's first step, once per flow
 * record. The first GET loads the sfwRecMain row and stops if there is none or MailToFirstLevel is
 * "1". Otherwise it finds the first step, queries its distinct pass users and mails each one with
 * a usable address. It then sets and saves the flag it shares with the Advance page.
 */
using System;
using System.Collections.Generic;
using TM.Controller;
using System.Data;
using SELMEREN.SignFlow.DataAccessLayer;
using SELMEREN.SignFlow.DataAccessLayer.ColumnModel;
using SELMEREN.SignFlow.DataAccessLayer.TableModel;
using System.Net.Mail;
using SignFlow.BusinessLayer.Module;
using ToolsFun;
using BL.Message.BIZ;

namespace UI.SignFlow.Web.MailNotify.ToFirst
{
    public class Default : System.Web.UI.Page
    {
        protected void Page_PreInit(object sender, EventArgs e)
        {
            if(IsPostBack)
                return;

            string FID = Request["FID"];
            // The keys are read by the literal names FID and PK, not the SysModule name constants.
            string PK = Request["PK"];
            DataTable data = SysTable.sfwRecMain.GetDataRow(FID, PK);

             if (data.Rows.Count==0)
                return;
            DataRow row = data.Rows[0];
            if (CtrlDataRow.GetVal(ref row, sfwRecMain.MailToFirstLevel)=="1")
                return;

            // The step is always the form's first step, not the record's current step.
            string firstLvId = SysModule.GetFirstLevelID(FID);
            SQLScript script = new SQLScript();

            script.SQL = "SELECT payName, payEMail ";
            script.SQL = "FROM basPayName";
            script.SQL = "WHERE payKind = '1'--員工";
            // Candidates are employees whose payCode is among the pass users for this form, first
            // step and key; the inner query drops null codes.
            script.SQL = "AND payCode IN (";
            script.SQL = "\tSELECT payCode FROM basPayName";
            script.SQL = "\tWHERE payCode IN (";
            script.SQL = "\t\tSELECT payCode ";
            script.SQL = "\t\tFROM sfwLevelPassUsersDync";
            script.SQL = "\t\tWHERE FormID = @FormID AND LevelID = @LevelID AND FormPK = @FormPK";
            script.SQL = "\t)";
            script.SQL = "\tAND payCode IS NOT NULL";
            script.SQL = ")";
            // Grouping sends one mail per distinct name and address; addresses are not filtered
            // here.
            script.SQL = "GROUP BY payName, payEMail";

            DBParam param = new DBParam();
            param.Add("@FormID", FID);
            param.Add("@LevelID", firstLvId);
            param.Add("@FormPK", PK);

            DataTable table = CtrlDB.ExecQuery(script, param);

            
            int emailId = 4;
            string subject = "請購待處理通知";
            foreach (DataRow userRow in table.Rows)
            {
                DataRow user = userRow;
                string userName = CtrlDataRow.GetVal(ref user, "payName");
                string mail = CtrlDataRow.GetVal(ref user, "payEMail");

                // Blank or whitespace-only addresses are skipped, so those people get no mail and
                // do not stop the loop.
                if( mail.Trim().Length==0)
                    continue;

                string typeName = SysModule.GetFormName(CtrlDataRow.GetVal(ref row, sfwRecMain.FormID));
                string applicant = CtrlDataRow.GetVal(ref row, sfwRecMain.CreateUserName);
                string formNumber = CtrlDataRow.GetVal(ref row, sfwRecMain.FormNumber);
                string descript = CtrlDataRow.GetVal(ref row, sfwRecMain.Descript);
                // Parse throws on an empty or unparseable creation time, ending the page before
                // the flag is saved.
                DateTime dt =DateTime.Parse( CtrlDataRow.GetVal(ref row, sfwRecMain.CreateDTime));
                string dtString = dt.ToString();

                string receiver = userName;
                Dictionary<string, string> bodyArgs = new Dictionary<string, string>();
                if (bodyArgs.ContainsKey("Receiver"))
                    bodyArgs["Receiver"] = receiver;
                else
                    bodyArgs.Add("Receiver", receiver);
                bodyArgs.Add("FormName", typeName);
                bodyArgs.Add("Applicant", applicant);
                bodyArgs.Add("FormNumber", formNumber);
                bodyArgs.Add("Descript", descript);
                bodyArgs.Add("CreateDTimeString", dtString);

                List<MailAddress> sendList = new List<MailAddress>();
                sendList.Add(new MailAddress(mail, receiver));

                string result = BLMail.SendMail(sendList, subject, emailId, bodyArgs);
                // A failed send shows its message, and the remaining recipients are still mailed.
                if ((result ?? "") != "")
                {
                    WebMsgFun.Show(result);
                }
            }

            // Saving the flag here makes later requests for this record, on this page or the
            // Advance page, return before mailing.
            CtrlDataRow.SetVal(ref row, sfwRecMain.MailToFirstLevel, "1");
            SysOperation.UpdateMailToFirstLevelFlagAfterSendMail(data);
        }
    }
}
