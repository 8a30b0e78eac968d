/*
 * Sends a notice mail to each employee who can pass the flow record's current step, once per
 * record. The first GET loads the sfwRecMain row by form ID and key and stops if there is none or
 * its MailToFirstLevel flag is "1". Otherwise it mails each distinct recipient the same form
 * details, then sets and saves that flag, which the ToFirst page also checks.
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

namespace UI.SignFlow.Web.MailNotify.Advance
{
    public class Default : System.Web.UI.Page
    {
        protected void Page_PreInit(object sender, EventArgs e)
        {
            // Only the first GET does any work, so a postback sends nothing.
            if(IsPostBack)
                return;

            string FID = Request[ SysModule.FORM_ID_NAME];
            string PK = Request[ SysModule.FORM_PK_NAME];
            DataTable data = SysTable.sfwRecMain.GetDataRow(FID, PK);

            if (data.Rows.Count == 0)
                return;
            DataRow row = data.Rows[0];
            // A flag of "1" means mail was already sent for this record, so a reload sends none.
            if (CtrlDataRow.GetVal(ref row, sfwRecMain.MailToFirstLevel) == "1")
                return;

            SQLScript script = new SQLScript();
            //表單目前所在關卡的個別簽核人員
            script.SQL = "SELECT payName, payEMail";
            script.SQL = "FROM basPayName";
            // Recipients are employees with a non-empty address whose payCode is among the pass
            // users stored for this form, key and the record's CurrentLevelID.
            script.SQL = "WHERE payKind = '1'--員工";
            script.SQL = "AND ISNULL(payEMail, '') <> ''";
            script.SQL = "AND payCode IN (";
            script.SQL = "\tSELECT LPU.payCode";
            script.SQL = "\tFROM sfwLevelPassUsersDync LPU JOIN sfwRecMain RM";
            script.SQL = "\t\tON LPU.FormID = RM.FormID AND LPU.FormPK = RM.FormPK AND LPU.LevelID = RM.CurrentLevelID";
            script.SQL = "\tWHERE RM.FormID = @FormID AND RM.FormPK = @FormPK";
            script.SQL = ")";
            // Grouping by name and address gives a person listed twice for the step one mail.
            script.SQL = "GROUP BY payName, payEMail";
            DBParam param = new DBParam();
            param.Add("@FormID", FID);
            param.Add("@FormPK", PK);
            DataTable table = CtrlDB.ExecQuery(script, param);

            int emailId = 5;
            string subject = "來自動支請購系統的通知信件";
            foreach (DataRow userRow in table.Rows)
            {
                DataRow user = userRow;
                string userName = CtrlDataRow.GetVal(ref user, "payName");
                string mail = CtrlDataRow.GetVal(ref user, "payEMail");

                // These values come from the single record row, so every recipient gets the same
                // details.
                string typeName = SysModule.GetFormName(CtrlDataRow.GetVal(ref row, sfwRecMain.FormID));
                string applicant = CtrlDataRow.GetVal(ref row, sfwRecMain.CreateUserName);
                string formNumber = CtrlDataRow.GetVal(ref row, sfwRecMain.FormNumber);
                string descript = CtrlDataRow.GetVal(ref row, sfwRecMain.Descript);

                // Parse throws on an empty or unparseable creation time, ending the page before
                // the flag is set.
                DateTime dt =DateTime.Parse( CtrlDataRow.GetVal(ref row, sfwRecMain.CreateDTime));
                string dtString = dt.ToString();

                string receiver = userName;
                Dictionary<string, string> bodyArgs = new Dictionary<string, string>();

                if (bodyArgs.ContainsKey("Receiver"))
                    bodyArgs["Receiver"] = receiver;
                else
                    bodyArgs.Add("Receiver"
                        , receiver);
                bodyArgs.Add("FormName"
                    , typeName);
                bodyArgs.Add("Applicant"
                    , applicant);
                bodyArgs.Add("FormNumber"
                    , formNumber);
                bodyArgs.Add("Descript"
                    , descript);
                bodyArgs.Add("CreateDTimeString"
                    , dtString);

                List<MailAddress> sendList = new List<MailAddress>();
                sendList.Add(new MailAddress(mail, receiver));

                string result = BLMail.SendMail(sendList, subject, emailId, bodyArgs);
                // A non-empty result is shown as a message, and the loop goes on to the next
                // recipient.
                if ((result ?? "") != "")
                {
                    WebMsgFun.Show(result);
                }
            }

            // The flag is set on the row inside data, and that table is what gets saved, so later
            // requests return early.
            CtrlDataRow.SetVal(ref row, sfwRecMain.MailToFirstLevel, "1");
            SysOperation.UpdateMailToFirstLevelFlagAfterSendMail(data);
        }
    }
}
