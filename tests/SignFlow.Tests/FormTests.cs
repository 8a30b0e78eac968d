/*
 * Works the expense confirmation, payable and retrieve list pages through signed-in Site sessions,
 * checking both the HTML that comes back and the database rows the pages change. Button finds the
 * posted name of a button in the grid row of a given form number, so the tests can click it the
 * way a browser would. Query reduces the address a click redirected to into its path and the
 * chosen query values, joined by "|". Stages and SignOffTests.Row read the tables as "|"-joined
 * values. The tests confirm, send back and decide sample forms, so their database changes remain
 * after they finish.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

namespace SignFlow.Tests
{
    /// <summary>
    /// The expense confirmation, payable and retrieve lists, on the forms 115:611 to 115:631 of
    /// stubs/data/signoff.sql: user 601 is their applicant, 602 has eleven to confirm, 603 decided 115:618 to 115:620,
    /// user 4 (E004) may pay and user 2 may not; and A1150011-1 of stubs/data/forms.sql, decided by user 3.
    /// </summary>
    public class FormTests
    {
        private const string Root = "UI.SignFlow.Web/Form/";

        private static Site Open(string user, string path)
        {
            // Signs in as the user and loads the page under Root, which leaves the session on that
            // list.
            Site site = Site.SignIn(user);
            site.Get(Root + path);
            return site;
        }

        /// <summary>The name of the button with this ID in the grid row of this form number.</summary>
        private static string Button(Site site, string number, string id)
        {
            // The row pattern takes one whole <tr>...</tr> that never crosses a closing </tr> and
            // contains a cell reading exactly >number<; the second pattern takes the first name
            // ending in $id in that row. When the form is not listed, both give an empty string.
            string row = Regex.Match(site.Html, "<tr>((?!</tr>).)*>" + number + "<((?!</tr>).)*</tr>", RegexOptions.Singleline).Value;
            return Regex.Match(row, "name=\"([^\"]*\\$" + id + ")\"").Groups[1].Value;
        }

        private static string Query(Site site, params string[] keys)
        {
            // For example, a redirect to /UI.SignFlow.Web/Payment.aspx?CID=614&type=R gives
            // "/UI.SignFlow.Web/Payment.aspx?614|R|" for the keys CID, type and datastatus,
            // because a missing key adds an empty part.
            return site.Location.AbsolutePath + "?" + string.Join("|", System.Array.ConvertAll(keys,
                k => System.Uri.UnescapeDataString(Regex.Match(site.Location.Query, "[?&]" + k + "=([^&]*)").Groups[1].Value)));
        }

        private static string Stages(string formPK)
        {
            // The counts in sfwConfirmable, sfwPayable and sfwConfirmableBak, for instance "0|1|1"
            // once a form has been confirmed.
            return SignOffTests.Row("SELECT (SELECT COUNT(*) FROM sfwConfirmable WHERE FormPK = @PK), (SELECT COUNT(*) FROM sfwPayable WHERE FormPK = @PK), (SELECT COUNT(*) FROM sfwConfirmableBak WHERE FormPK = @PK)", formPK);
        }

        [Fact]
        public void ExpenseListShowsTheUsersFinishedFormsInPages()
        {
            Site site = Open("602", "Expense/");
            // The list shows ten rows per page, so ten of user 602's eleven forms appear on page 1
            // with the total 共 11 筆, and the last one is on page 2.
            Assert.Equal(10, Regex.Matches(site.Html, ">T6[23]\\d<").Count);
            Assert.Contains("共 11 筆", site.Html);
            site.Get(Root + "Expense/?page=2");
            Assert.Equal(1, Regex.Matches(site.Html, ">T6[23]\\d<").Count);
            Assert.DoesNotContain(">T611<", site.Html);
        }

        [Fact]
        public void ConfirmMovesTheFormToPaymentAndOffTheListOnlyOnce()
        {
            Site site = Open("601", "Expense/");
            // Both sessions load the list before either of them confirms, so the second click
            // posts from a stale page.
            Site again = Open("601", "Expense/");
            site.Click(Button(site, "T611", "btnConfirm"));
            Assert.Contains("已完成核銷確認。", site.Html);
            Assert.DoesNotContain(">T611<", site.Html);
            // Confirming moves the form out of sfwConfirmable into one sfwPayable row and one
            // sfwConfirmableBak row and adds one sfwRecTop row for case 611; the repeat must
            // change none of these.
            Assert.Equal("0|1|1", Stages("115:611"));
            Assert.Equal("1", SignOffTests.Row("SELECT COUNT(*) FROM sfwRecTop WHERE CaseID = 611", null));

            again.Click(Button(again, "T611", "btnConfirm"));
            Assert.Contains("您已經執行過確認核銷，請勿重複執行。", again.Html);
            Assert.Equal("0|1|1", Stages("115:611"));
            Assert.Equal("1", SignOffTests.Row("SELECT COUNT(*) FROM sfwRecTop WHERE CaseID = 611", null));
        }

        [Fact]
        public void ExpenseSendsToTheExpensePageWithTheFormsKeys()
        {
            Site site = Open("601", "Expense/");
            site.Click(Button(site, "T612", "btnExpense"));
            // The expense page gets case 612, form Trip0Form, key 115:612, number T612, flow
            // PrePay and type S.
            Assert.Equal("/UI.SignFlow.Web/PreExpense.aspx?612|Trip0Form|115:612|T612|PrePay|S", Query(site, "CID", "FID", "PK", "FN", "flow", "type"));
        }

        [Fact]
        public void ExpenseBackToPreviousLevelTakesTheFormOffTheListReopensItsLastLevelAndSyncsItsAccountingRecord()
        {
            Site site = Open("601", "Expense/");
            site.Click(Button(site, "T613", "btnBack"));
            Assert.Contains("退上一關動作完成。", site.Html);
            Assert.DoesNotContain(">T613<", site.Html);
            // The form is reopened at level 2 with finish and exec flags 0 and one sfwRecDtl row,
            // and its accounting record 613 comes back with both flags empty.
            Assert.Equal("2|0|0|1", SignOffTests.Row("SELECT CurrentLevelID, FinishFlag, ExecFlag, (SELECT COUNT(*) FROM sfwRecDtl WHERE FormPK = @PK) FROM sfwRecMain WHERE FormPK = @PK", "115:613"));
            Assert.Equal("|", SignOffTests.Row("SELECT acmPassFlag, acmReadyFlag FROM actMain WHERE acmNo = 613", null));
        }

        [Fact]
        public void PayableListNeedsThePayableRightAndShowsFormsWaitingForOrInPayment()
        {
            Site site = Open("2", "Payable/");
            // User 2 gets the refusal message and no form filter on the page.
            Assert.Contains("您沒有權限執行報支，請洽系統管理人員。", site.Html);
            Assert.DoesNotContain("cboForm", site.Html);

            // fFN=T61 narrows the list by form number; without dis it shows T614, which is waiting
            // for payment, and with dis=1 it shows T615, which is in payment.
            site = Open("4", "Payable/?fFN=T61");
            Assert.Contains(">T614<", site.Html);
            Assert.DoesNotContain(">T615<", site.Html);
            site.Get(Root + "Payable/?fFN=T61&dis=1");
            Assert.Contains(">T615<", site.Html);
            Assert.DoesNotContain(">T614<", site.Html);
        }

        [Fact]
        public void PayableFiltersNarrowTheListAndClear()
        {
            Site site = Open("4", "Payable/");
            // The filter must keep Payment3 selected in the form list, and clearing it redirects
            // to the page with an empty query string, which shows every form again, T616 included.
            site.Click("btnFilter", new Dictionary<string, string> { ["cboForm"] = "Payment3", ["txtFN"] = "T61" });
            Assert.Contains(">T614<", site.Html);
            Assert.DoesNotContain(">T616<", site.Html);
            Assert.Contains("selected=\"selected\" value=\"Payment3\"", site.Html);
            site.Click("btnClrFilter");
            Assert.Equal("", site.Location.Query);
            Assert.Contains(">T616<", site.Html);
        }

        [Fact]
        public void PayViewAndModifySendToThePaymentPageWithTheFormAndMode()
        {
            Site site = Open("4", "Payable/?fFN=T614");
            site.Click(Button(site, "T614", "btnPay"));
            // Pay adds datastatus=add, View sends only the case and type R with no datastatus, and
            // Modify on T615 in payment sends its own form Payment0 and key.
            Assert.Equal("/UI.SignFlow.Web/Payment.aspx?614|Payment3|115:614|T614|MixPay|S|add", Query(site, "CID", "FID", "PK", "FN", "flow", "type", "datastatus"));
            site.Get(Root + "Payable/?fFN=T614");
            site.Click(Button(site, "T614", "btnView"));
            Assert.Equal("/UI.SignFlow.Web/Payment.aspx?614|R|", Query(site, "CID", "type", "datastatus"));
            site.Get(Root + "Payable/?fFN=T615&dis=1");
            site.Click(Button(site, "T615", "btnModify"));
            Assert.Equal("/UI.SignFlow.Web/Payment.aspx?615|Payment0|115:615|T615|MixPay|S", Query(site, "CID", "FID", "PK", "FN", "flow", "type"));
        }

        [Fact]
        public void PayableBackToPreviousLevelReturnsAConfirmedFormToConfirmationAndReopensAFinishedFormAtItsLastLevel()
        {
            Site site = Open("601", "Expense/");
            // T617 is confirmed first so that it sits in payment; going back from the payable list
            // must return it to confirmation (1|0|0) and keep its sfwRecTop row.
            site.Click(Button(site, "T617", "btnConfirm"));
            site.Get(Root + "Payable/?fFN=T617");
            site.Click(Button(site, "T617", "btnBack"));
            Assert.Contains("退上一關動作完成。", site.Html);
            Assert.Equal("1|0|0", Stages("115:617"));
            Assert.Equal("1", SignOffTests.Row("SELECT COUNT(*) FROM sfwRecTop WHERE CaseID = 617", null));

            // User 3 decides A1150011-1 (key 115:11:115:0:1) by clicking actbtns$REPLACE_DECIDE on
            // the SubPayable sign-off page, which puts it on the payable list as a finished form;
            // going back then reopens it at level 2 with flags 0, one detail row and no payable
            // row.
            SignOffTests.Open("3", "SubPayable", "115:11:115:0:1", "1").Click("actbtns$REPLACE_DECIDE");
            site.Get(Root + "Payable/?fFN=A1150011-1");
            site.Click(Button(site, "A1150011-1", "btnBack"));
            Assert.Contains("退上一關動作完成。", site.Html);
            Assert.Equal("2|0|0|1|0", SignOffTests.Row("SELECT CurrentLevelID, FinishFlag, ExecFlag, (SELECT COUNT(*) FROM sfwRecDtl WHERE FormPK = @PK), (SELECT COUNT(*) FROM sfwPayable WHERE FormPK = @PK) FROM sfwRecMain WHERE FormPK = @PK", "115:11:115:0:1"));
        }

        [Fact]
        public void RetrieveListShowsRequestFormsTheUserDecidedThatWaitForConfirmation()
        {
            // T620 was also decided by user 603 but must not be listed, and T611 belongs to
            // another user's forms.
            Site site = Open("603", "Retrieve/");
            Assert.Contains(">T618<", site.Html);
            Assert.DoesNotContain(">T620<", site.Html);
            Assert.DoesNotContain(">T611<", site.Html);
        }

        [Fact]
        public void RetrieveBackToPreviousLevelReopensTheFormAtItsLastLevel()
        {
            Site site = Open("603", "Retrieve/");
            site.Click(Button(site, "T619", "btnBack"));
            Assert.Contains("退上一關動作完成。", site.Html);
            Assert.DoesNotContain(">T619<", site.Html);
            // The form is reopened at level 2 with flags 0 and one detail row, it is no longer
            // confirmable, and accounting record 619 comes back with an empty pass flag.
            Assert.Equal("2|0|0|1|0", SignOffTests.Row("SELECT CurrentLevelID, FinishFlag, ExecFlag, (SELECT COUNT(*) FROM sfwRecDtl WHERE FormPK = @PK), (SELECT COUNT(*) FROM sfwConfirmable WHERE FormPK = @PK) FROM sfwRecMain WHERE FormPK = @PK", "115:619"));
            Assert.Equal("", SignOffTests.Row("SELECT acmPassFlag FROM actMain WHERE acmNo = 619", null));
        }
    }
}
