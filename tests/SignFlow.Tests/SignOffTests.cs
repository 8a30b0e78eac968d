/*
 * Drives the sign-off page under Action/ on fixture records and checks what each button did
 * through the database, the mail folder and the page's hidden redirect fields. Open builds the URL
 * with the six-character check code the app expects, or with one given by the caller, and
 * ListTests and SettingTests reuse it. Row reads the first row of a query that takes @PK, Mails
 * decodes the .eml files in Site.MailDir, and Hidden reads the value of an input. Each test acts
 * on its own record, so their state changes do not overlap.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using TM.Controller;
using Xunit;

namespace SignFlow.Tests
{
    /// <summary>
    /// The sign-off page and the pages its buttons run afterwards, on the forms 115:601 to 115:610 of
    /// stubs/data/signoff.sql: user 2 (E002) signs the first level, user 3 (E003) the last.
    /// </summary>
    public class SignOffTests
    {
        /// <summary>
        /// Default check code example: "Payment0" + "115:601" + "1" gives the MD5 text of
        /// "Payment0115:6011", and its characters 25 to 30 are taken. The parameters go into the
        /// URL without encoding.
        /// </summary>
        internal static Site Open(string user, string formID, string formPK, string levelID, string checkCode = null)
        {
            Site site = Site.SignIn(user);
            site.Get("UI.SignFlow.Web/Action/?FID=" + formID + "&PK=" + formPK + "&VID=" + levelID + "&CC="
                + (checkCode ?? CtrlEncryption.GetMD5Text(formID + formPK + levelID).Substring(25, 6)));
            return site;
        }

        /// <summary>The first row of the query (parameter @PK), its values joined by "|".</summary>
        internal static string Row(string sql, string formPK)
        {
            DataTable table = CtrlDB.ExecQuery(sql, new DBParam("@PK", formPK));
            // Gives null when there is no row, so a missing record differs from any expected text.
            // Queries without @PK are called with null for formPK.
            return table.Rows.Count == 0 ? null : string.Join("|", table.Rows[0].ItemArray);
        }

        /// <summary>The bodies of the mails sent to this address that name this form number.</summary>
        private static string[] Mails(string to, string number)
        {
            // Keeps mails whose text has the address in angle brackets, takes everything after the
            // first blank line and decodes it as base64 UTF-8. A body that is not base64 throws.
            // Mails from other tests stay in the folder, which is why the form number filter keeps
            // them apart.
            return Directory.GetFiles(Site.MailDir, "*.eml").Select(File.ReadAllText)
                .Where(mail => mail.Contains("<" + to + ">"))
                .Select(mail => Encoding.UTF8.GetString(Convert.FromBase64String(mail.Substring(mail.IndexOf("\r\n\r\n") + 4))))
                .Where(body => body.Contains(number)).ToArray();
        }

        private static string Hidden(Site site, string name)
        {
            // Gives "" when the input has no value attribute.
            return Regex.Match(site.Input(name), "value=\"([^\"]*)\"").Groups[1].Value;
        }

        [Fact]
        public void OpeningShowsTheFormItsLevelsAndOneButtonPerActionAndAWrongCheckCodeIsRefused()
        {
            Site site = Open("2", "Payment0", "115:601", "1");
            Assert.Contains("<td>T601</td>", site.Html);
            Assert.Contains("<td>簽核測試：開啟</td>", site.Html);
            // By default the level has no attachment frame.
            Assert.DoesNotContain("iatturl", site.Html);
            Assert.Contains("單位主管<br />陳大文", site.Html);
            Assert.Contains("<td>2</td><td>決行</td><td>尚未執行</td>", site.Html);
            // One button per action of the level, in page order, followed by back.
            Assert.Equal("Approve,Sending,Back_to_applicant,REPLACE_DECIDE,back",
                string.Join(",", Regex.Matches(site.Html, "name=\"actbtns\\$(\\w+)\"").Cast<Match>().Select(m => m.Groups[1].Value)));
            Assert.DoesNotContain("檢查碼不正確", site.Html);

            // A level with an attachment page shows it in a frame, read-only, for this form.
            DBParam level = new DBParam("@URI", "Form/Attach/ATI_sfwAttach.aspx?type=A");
            // The attachment page is set only for this Open and reset right after, before any
            // assertion can fail.
            CtrlDB.ExecNonQuery("UPDATE sfwLevel SET TargetURI = @URI WHERE FormID = 'Payment0' AND LevelID = '1'", level);
            site = Open("2", "Payment0", "115:601", "1");
            CtrlDB.ExecNonQuery("UPDATE sfwLevel SET TargetURI = '' WHERE FormID = 'Payment0' AND LevelID = '1'", level);
            // The frame gets type=R and the record key, with the colon URL-encoded as %3a.
            Assert.Contains("Form/Attach/ATI_sfwAttach.aspx?type=R&amp;FID=Payment0&amp;PK=115%3a601", site.Html);

            // A wrong check code must refuse the page and render no action buttons.
            site = Open("2", "Payment0", "115:601", "1", "000000");
            Assert.Contains("檢查碼不正確，請從待辦單元重新進入。", site.Html);
            Assert.DoesNotContain("actbtns$", site.Html);
            // Posting the button anyway must leave the record at level 1.
            site.Click("actbtns$Approve");
            Assert.Equal("1", Row("SELECT CurrentLevelID FROM sfwRecMain WHERE FormPK = @PK", "115:601"));
        }

        [Fact]
        public void ApproveMovesTheFormToTheNextLevelLogsItMailsTheNextSignersAndSendsToTheToDoList()
        {
            Site site = Open("2", "Payment1", "115:602", "1");
            site.Click("actbtns$Approve", new Dictionary<string, string> { ["txtMemo"] = "核可" });
            Assert.Equal("2", Row("SELECT CurrentLevelID FROM sfwRecMain WHERE FormPK = @PK", "115:602"));
            // PassFlag 1, the memo and the signer's name are written for level 1.
            Assert.Equal("1|核可|陳大文", Row("SELECT PassFlag, PassMemo, PassUserName FROM sfwRecDtl WHERE FormPK = @PK AND LevelID = '1'", "115:602"));
            Assert.Equal("Approve|核可", Row("SELECT ActID, PassMemo FROM sfwRecDtlLog WHERE FormPK = @PK", "115:602"));
            // Assert.Single demands exactly one mail for T602 to the next level's signer.
            Assert.Contains("已由 陳大文 執行「同意」", Assert.Single(Mails("e003@example.com", "T602")));
            // The hidden isredirect and url fields tell the page to go on to the to-do list.
            Assert.Equal("1", Hidden(site, "isredirect"));
            Assert.EndsWith("/Todo", Hidden(site, "url"));
        }

        [Fact]
        public void ApproveAtTheLastLevelFinishesTheFormSyncsItsAccountingRecordQueuesItForConfirmationOnceAndMailsThePayer()
        {
            Site site = Open("3", "Payment0", "115:603", "2");
            site.Click("actbtns$Approve");
            // At the last level, approving hands the form on for confirmation.
            Assert.Contains("您已經同意了這個關卡，已轉交承辦人確認核銷。", site.Html);
            Assert.Equal("1|1|李美華", Row("SELECT FinishFlag, ExecFlag, ExecUserName FROM sfwRecMain WHERE FormPK = @PK", "115:603"));
            // The query has no @PK, so null is passed; the actMain row of case 603 mirrors the
            // finish.
            Assert.Equal("1|1|李美華", Row("SELECT acmPassFlag, acmReadyFlag, acmPassUser FROM actMain WHERE acmNo = 603", null));
            Assert.Equal("1", Row("SELECT COUNT(*) FROM sfwConfirmable WHERE CaseID = 603 AND FormPK = @PK", "115:603"));
            // Running the confirmation step again must not add a second queue row.
            site.Get("UI.SignFlow.Web/Procs/ToConfirmable/Default.aspx?CID=603&FID=Payment0&PK=115:603");
            Assert.Equal("1", Row("SELECT COUNT(*) FROM sfwConfirmable WHERE CaseID = 603 AND FormPK = @PK", "115:603"));
            Assert.Single(Mails("e002@example.com", "T603"));
        }

        [Fact]
        public void SendMovesTheFormOnWithAnUnpassedRecordAndSendsToTheHandledList()
        {
            Site site = Open("2", "Payment2", "115:604", "1");
            site.Click("actbtns$Sending");
            Assert.Equal("2", Row("SELECT CurrentLevelID FROM sfwRecMain WHERE FormPK = @PK", "115:604"));
            // Sending leaves PassFlag at 0 and writes a default memo.
            Assert.Equal("0|同意此案件", Row("SELECT PassFlag, PassMemo FROM sfwRecDtl WHERE FormPK = @PK AND LevelID = '1'", "115:604"));
            Assert.Equal("Sending", Row("SELECT ActID FROM sfwRecDtlLog WHERE FormPK = @PK", "115:604"));
            // After sending, the page goes to the handled list instead of the to-do list.
            Assert.EndsWith("/Done/", Hidden(site, "url"));
        }

        [Fact]
        public void BackToPreviousLevelReopensTheFirstLevelMailsItsSignersAndIsRefusedOnceTheFormHasLeft()
        {
            Site site = Open("3", "Payment3", "115:605", "2");
            site.Click("actbtns$Back_to_Previous_Level");
            // The form returns to level 1 and MailToFirstLevel is set.
            Assert.Equal("1|1", Row("SELECT CurrentLevelID, MailToFirstLevel FROM sfwRecMain WHERE FormPK = @PK", "115:605"));
            // The level records are removed while the log keeps the back action.
            Assert.Equal("0|1", Row("SELECT (SELECT COUNT(*) FROM sfwRecDtl WHERE FormPK = @PK), (SELECT COUNT(*) FROM sfwRecDtlLog WHERE FormPK = @PK AND ActID = 'Back_to_Previous_Level')", "115:605"));
            Assert.Contains("等待您簽核", Assert.Single(Mails("e002@example.com", "T605")));

            // The form has left level 2, so repeating the action is refused.
            site = Open("3", "Payment3", "115:605", "2");
            site.Click("actbtns$Back_to_Previous_Level");
            Assert.Contains("您沒有權限操作此單據。", site.Html);
        }

        [Fact]
        public void BackToPreviousLevelOnAnAdvanceMailsTheSignersOfTheLevelItReturnsToOnce()
        {
            Site site = Open("3", "Advance", "115:606", "2");
            site.Click("actbtns$Back_to_Previous_Level");
            Assert.Equal("1|1", Row("SELECT CurrentLevelID, MailToFirstLevel FROM sfwRecMain WHERE FormPK = @PK", "115:606"));
            Assert.Contains("送出的預支申請已由", Assert.Single(Mails("e002@example.com", "T606")));
        }

        [Fact]
        public void BackToApplicantTakesTheFormOutOfTheFlowAndIsRefusedOnADecidedForm()
        {
            Site site = Open("2", "WorkingForm", "115:607", "1");
            site.Click("actbtns$Back_to_applicant");
            // The main and level records are removed and only the log entry stays.
            Assert.Equal("0|0|1", Row("SELECT (SELECT COUNT(*) FROM sfwRecMain WHERE FormPK = @PK), (SELECT COUNT(*) FROM sfwRecDtl WHERE FormPK = @PK), (SELECT COUNT(*) FROM sfwRecDtlLog WHERE FormPK = @PK AND ActID = 'Back_to_applicant')", "115:607"));

            // Record 115:614 is already decided, so the action is refused.
            site = Open("3", "Payment3", "115:614", "2");
            site.Click("actbtns$Back_to_applicant");
            Assert.Contains("此單據已決行，不可執行退承辦人", site.Html);
        }

        [Fact]
        public void BackToApplicantOnASubPayableReturnsItsRequestToTheConfirmationQueue()
        {
            Site site = Open("2", "SubPayable", "115:608:115:0:1", "1");
            site.Click("actbtns$Back_to_applicant");
            // The request for case 608 is back in sfwConfirmable, and its backup and top rows are
            // gone.
            Assert.Equal("1|0|0|1", Row("SELECT (SELECT COUNT(*) FROM sfwConfirmable WHERE CaseID = 608 AND FormID = 'Payment0' AND FormPK = '115:608'), (SELECT COUNT(*) FROM sfwConfirmableBak WHERE CaseID = 608), (SELECT COUNT(*) FROM sfwRecMain WHERE FormPK = @PK), (SELECT COUNT(*) FROM sfwRecTop WHERE CaseID = 608)", "115:608:115:0:1"));
        }

        [Fact]
        public void DecideFinishesAnExpenseSyncsItsPaymentRowAndMailsThePayer()
        {
            Site site = Open("3", "Expense", "115:609:115:1", "2");
            site.Click("actbtns$DECIDE", new Dictionary<string, string> { ["txtMemo"] = "准予結報" });
            Assert.Equal("1|1", Row("SELECT FinishFlag, ExecFlag FROM sfwRecMain WHERE FormPK = @PK", "115:609:115:1"));
            Assert.Equal("DECIDE|准予結報", Row("SELECT ActID, PassMemo FROM sfwRecDtlLog WHERE FormPK = @PK AND LevelID = '2'", "115:609:115:1"));
            // The actPay row of case 609 is marked passed and ready with the signer's name.
            Assert.Equal("1|1|李美華", Row("SELECT acpPassFlag, acpReadyFlag, acpPassUser FROM actPay WHERE acmNo = 609", null));
            Assert.Contains("准予結報", Assert.Single(Mails("e002@example.com", "T609")));
        }

        [Fact]
        public void ReplaceDecideLogsEveryLevelLeftFinishesTheFormAndMovesItToPaymentOnce()
        {
            Site site = Open("3", "SubPayable", "115:610:115:0:1", "1");
            site.Click("actbtns$REPLACE_DECIDE");
            // REPLACE_DECIDE queues the record for payment once.
            Assert.Equal("1", Row("SELECT COUNT(*) FROM sfwPayable WHERE CaseID = 610 AND FormPK = @PK", "115:610:115:0:1"));
            // Running the payment step again must keep that single row, as the third count below
            // checks.
            site.Get("UI.SignFlow.Web/Procs/ToPayable/Default.aspx?CID=0&FID=SubPayable&PK=115:610:115:0:1");
            Assert.Equal("2|1|1", Row("SELECT CurrentLevelID, FinishFlag, ExecFlag FROM sfwRecMain WHERE FormPK = @PK", "115:610:115:0:1"));
            // Two level records and two log rows, one for each level left.
            Assert.Equal("2|2|1", Row("SELECT (SELECT COUNT(*) FROM sfwRecDtl WHERE FormPK = @PK), (SELECT COUNT(*) FROM sfwRecDtlLog WHERE FormPK = @PK), (SELECT COUNT(*) FROM sfwPayable WHERE CaseID = 610 AND FormPK = @PK)", "115:610:115:0:1"));
            Assert.Equal("1|1", Row("SELECT (SELECT acpPassFlag FROM actPay WHERE acmNo = 610), (SELECT acpPassFlag FROM actPay1 WHERE acmNo = 610)", null));
            // Both payment rows take their pass time from the record's ExecDTime.
            Assert.Equal("1|1", Row("SELECT (SELECT COUNT(*) FROM actPay P, sfwRecMain RM WHERE P.acmNo = 610 AND RM.FormPK = @PK AND P.acpPassDTime = RM.ExecDTime), (SELECT COUNT(*) FROM actPay1 P, sfwRecMain RM WHERE P.acmNo = 610 AND RM.FormPK = @PK AND P.acpPassDTime = RM.ExecDTime)", "115:610:115:0:1"));
        }
    }
}
