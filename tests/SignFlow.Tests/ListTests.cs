/*
 * Drives the list pages of the web app as user 50 and checks what they render by matching the
 * returned HTML with regular expressions. Every test starts from Open, which signs in and loads a
 * path under Root, so each test gets its own session; later Get and Click calls on the same Site
 * reuse it. Numbers pulls the fixture's L09xx form numbers in page order, and Row cuts out the one
 * table row holding a number, so assertions can check both order and per-row cells.
 * AssertNoMatchAndPastLastPage is shared by every list unit for the empty-result and out-of-range
 * paging cases.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Web;
using SignFlow.BusinessLayer.Module;
using TM.Controller;
using Xunit;

namespace SignFlow.Tests
{
    /// <summary>
    /// The start page, the menu bar, the lists and the sign history, used by user 50 (L050) on the forms of
    /// stubs/data/lists.sql (numbers L0901 to L0916).
    /// </summary>
    public class ListTests
    {
        /// <summary>
        /// Root is put in front of every relative path and, with a leading slash, in front of the
        /// expected locations, so it must keep its trailing slash.
        /// </summary>
        private const string Root = "UI.SignFlow.Web/";

        /// <summary>
        /// Signs in as user "50" before the first Get, so the page is requested within that user's
        /// session.
        /// </summary>
        private static Site Open(string path)
        {
            Site site = Site.SignIn("50");
            site.Get(Root + path);
            return site;
        }

        /// <summary>The numbers of the listed forms of lists.sql, in the order shown.</summary>
        private static string Numbers(Site site)
        {
            // The pattern only takes cells that hold exactly L09 and two digits, so other cells
            // and forms outside the fixture are ignored. Matches come back in document order, so
            // the joined text records the displayed order, e.g. "L0903,L0902,L0901"; a page with
            // no such cell gives "".
            return string.Join(",", Regex.Matches(site.Html, "<td>(L09\\d\\d)</td>").Cast<Match>().Select(m => m.Groups[1].Value));
        }

        private static string Row(Site site, string number)
        {
            // Singleline lets the dot cross line breaks, while the ((?!</tr>).)* parts stop the
            // match from running past a row end. The result is the one <tr>…</tr> that holds the
            // number cell, or "" when there is none. The number is inserted into the pattern as
            // is.
            return Regex.Match(site.Html, "<tr>((?!</tr>).)*<td>" + number + "</td>((?!</tr>).)*</tr>", RegexOptions.Singleline).Value;
        }

        /// <summary>A filter that matches nothing shows an empty list without the pager; a page past the last goes to page 1.</summary>
        private static void AssertNoMatchAndPastLastPage(string unit)
        {
            // The applicant flag together with the form number "none" is expected to match no
            // form, so the list is empty.
            Site site = Open(unit + "?" + SysModule.FILTER_I_AM_APPLICANT_NAME + "=1&" + SysModule.FILTER_FORM_NUMBER_NAME + "=none");
            Assert.Contains("查無資料", site.Html);
            Assert.DoesNotContain("_pager", site.Html);
            // Page 99 lies beyond every page of the fixture; the app is expected to answer with a
            // location whose query carries page=1.
            site.Get(Root + unit + "?" + SysModule.FILTER_I_AM_APPLICANT_NAME + "=1&page=99");
            Assert.Contains("page=1", site.Location.Query);
        }

        [Fact]
        public void StartPageSendsToTheToDoListOrTheNamedUnitWithMenuID()
        {
            Site site = Open("Index.aspx?MenuID=7");
            Assert.Equal("/" + Root + "Todo/?MenuID=7", site.Location.PathAndQuery);
            site.Get(Root + "Index.aspx?" + SysModule.DEFAULT_UNIT_NAME + "=Done&MenuID=7");
            Assert.Equal("/" + Root + "Done/?MenuID=7", site.Location.PathAndQuery);
        }

        [Fact]
        public void ToDoListsUnfinishedFormsAtTheUsersLevelsNewestFirstInPages()
        {
            // L0913 by per-record pass user, L0912 by decide user, the rest by pass user; L0914 waits at a level
            // of someone else and L0915 is finished.
            Site site = Open("Todo/");
            // Page one holds ten rows and page two the remaining three.
            Assert.Equal("L0913,L0912,L0911,L0910,L0909,L0908,L0907,L0906,L0905,L0904", Numbers(site));
            // The to-do menu item is menubar_td1, and it must be marked current.
            Assert.Contains("id=\"menubar_td1\" class=\"current\"", site.Html);
            site.Get(Root + "Todo/?page=2");
            Assert.Equal("L0903,L0902,L0901", Numbers(site));
        }

        [Fact]
        public void ToDoFiltersNarrowTheListStayFilledAndClear()
        {
            Site site = Open("Todo/");
            // The four filters combined leave only L0912.
            site.Click("btnFilter", new Dictionary<string, string> { ["cboForm"] = "BusBookWash", ["txtFN"] = "L09", ["txtWorkUser"] = "林測試", ["txtDescript"] = "清單測試" });
            Assert.Equal("L0912", Numbers(site));
            // After the postback the dropdown and the text box still show the filter values.
            Assert.Contains("selected=\"selected\" value=\"BusBookWash\"", site.Html);
            Assert.Contains("value=\"林測試\"", site.Input("txtWorkUser"));
            site.Click("btnClrFilter");
            // Clearing brings back a full first page of ten rows and empties the text box.
            Assert.Equal(10, Numbers(site).Split(',').Length);
            Assert.DoesNotContain("value", site.Input("txtWorkUser"));
            AssertNoMatchAndPastLastPage("Todo/");
        }

        [Fact]
        public void ToDoActionOpensTheSignOffPageWithItsCheckCode()
        {
            Site site = Open("Todo/?" + SysModule.FILTER_FORM_NUMBER_NAME + "=L0912");
            // The action button's name has a generated prefix, so it is found by its btnAction
            // suffix.
            site.Click(Regex.Match(site.Html, "name=\"([^\"]*btnAction)\"").Groups[1].Value);
            var query = HttpUtility.ParseQueryString(site.Location.Query);
            Assert.Equal("/" + Root + "Action/", site.Location.AbsolutePath);
            // The query names the form, the record key and the level of L0912.
            Assert.Equal(new[] { "BusBookWash", "115:912", "12" }, new[] { query[SysModule.FORM_ID_NAME], query[SysModule.FORM_PK_NAME], query[SysModule.LEVEL_ID_NAME] });
            // The check code is six characters from index 25 of the MD5 text of "BusBookWash" +
            // "115:912" + "12", the same rule SignOffTests.Open uses.
            Assert.Equal(CtrlEncryption.GetMD5Text("BusBookWash115:91212").Substring(25, 6), query[SysModule.CHECK_CODE_NAME]);
            Assert.Contains("L0912", site.Html);
            // The sign-off page must not show the wrong-check-code message.
            Assert.DoesNotContain("檢查碼不正確", site.Html);
        }

        [Fact]
        public void ReadyToDoListsUnfinishedFormsThatReachTheUserLater()
        {
            // L0914 waits at level 11 of someone else and reaches L050 at level 12; L0916 is finished. Each level
            // still to reach L050 is a row, named after the level unless it is the first.
            Site site = Open("ReadyTodo/?" + SysModule.FILTER_DESCRIPT_NAME + "=" + HttpUtility.UrlEncode("待辦確認"));
            // L0914 and L0913 each appear twice, one row for each level still to reach L050.
            Assert.Equal("L0914,L0914,L0913,L0913", Numbers(site));
            // A row named after its level, as for every row but the first.
            Assert.Contains("<td>主管確認</td>", site.Html);
            Assert.Contains("id=\"menubar_td2\" class=\"current\"", site.Html);
            site.Get(Root + "ReadyTodo/?page=3");
            // The third page holds the last seven rows.
            Assert.Equal("L0904,L0903,L0903,L0902,L0902,L0901,L0901", Numbers(site));
            AssertNoMatchAndPastLastPage("ReadyTodo/");
        }

        [Fact]
        public void DoneListsFormsTheUserSignsWithWhereEachNowStands()
        {
            Site site = Open("Done/");
            // The numbers are sorted before comparing, so the test does not depend on the Done
            // list's order.
            Assert.Equal("L0912,L0915,L0916", string.Join(",", Numbers(site).Split(',').OrderBy(n => n)));
            // Row checks where each form stands now: L0912 at the decide level, L0915 finished.
            Assert.Contains("總務決行", Row(site, "L0912"));
            Assert.Contains("完成流程", Row(site, "L0915"));
            site.Click("btnFilter", new Dictionary<string, string> { ["txtWorkUser"] = "林測試" });
            // Filtering by the signer's name drops L0916.
            Assert.Equal("L0912,L0915", string.Join(",", Numbers(site).Split(',').OrderBy(n => n)));
            AssertNoMatchAndPastLastPage("Done/");
        }

        [Fact]
        public void TraceFiltersEveryFormByFinishedAndOnlyMine()
        {
            Site site = Open("Trace/");
            // rdosFinish=1 keeps finished forms and chkMine=on keeps only the user's own.
            site.Click("btnFilter", new Dictionary<string, string> { ["txtDescript"] = "清單測試", ["rdosFinish"] = "1", ["chkMine"] = "on" });
            Assert.Equal("L0915", Numbers(site));
            // The radio with value 1 stays checked; the alternation accepts either attribute
            // order.
            Assert.Matches("checked=\"checked\"[^>]*value=\"1\"|value=\"1\"[^>]*checked=\"checked\"", site.Html);
            // chkMine is posted empty to untick it, rdosFinish=0 asks for unfinished forms and
            // cboForm picks one form.
            site.Click("btnFilter", new Dictionary<string, string> { ["cboForm"] = "todoAndConfirm", ["rdosFinish"] = "0", ["chkMine"] = "" });
            Assert.Equal("L0914,L0913", Numbers(site));
            AssertNoMatchAndPastLastPage("Trace/");
        }

        [Fact]
        public void DecideListsFinishedFormsOnlyMineAtFirstAndClearTurnsItOff()
        {
            Site site = Open("Decide/");
            // Opening Decide lands on a URL that sets the applicant filter to 1.
            Assert.Contains(SysModule.FILTER_I_AM_APPLICANT_NAME + "=1", site.Location.Query);
            Assert.Equal("L0915", Numbers(site));
            site.Click("btnClrFilter");
            // Clearing sets the flag to 0 rather than dropping it from the query.
            Assert.Contains(SysModule.FILTER_I_AM_APPLICANT_NAME + "=0", site.Location.Query);
            site.Click("btnFilter", new Dictionary<string, string> { ["txtDescript"] = "清單測試" });
            Assert.Equal("L0916,L0915", Numbers(site));
            AssertNoMatchAndPastLastPage("Decide/");
        }

        [Fact]
        public void SignHistorySearchesByFormNumberAndOnlyMineInPages()
        {
            Site site = Open("LogPrint/");
            // Without filters the history has enough rows to show the pager.
            Assert.Contains("_pager", site.Html);
            site.Click("btnFilter", new Dictionary<string, string> { ["cboForm"] = "BusBookWash", ["txtFN"] = "L09", ["chkMine"] = "on" });
            Assert.Equal("L0912,L0915", Numbers(site));
            // The & between the parameters is HTML-encoded as &amp; inside the href.
            Assert.Contains("href=\"LogViewer.aspx?FID=BusBookWash&amp;PK=115:915\"", Row(site, "L0915"));
            Assert.Contains("href=\"Print.aspx?FID=BusBookWash&amp;PK=115:915\"", Row(site, "L0915"));
            AssertNoMatchAndPastLastPage("LogPrint/");
        }

        [Fact]
        public void LogViewerShowsEverySignOffOfOneForm()
        {
            Site site = Open("LogPrint/LogViewer.aspx?FID=BusBookWash&PK=115:915");
            // Each sign-off row holds level name, signer, action and memo, then a time cell that
            // is matched loosely.
            Assert.Matches("車輛管理員</td><td>林測試</td><td>同意</td><td>車輛可借</td><td>[^<]*2026", site.Html);
            Assert.Matches("總務決行</td><td>林測試</td><td>決行</td><td>准予借車</td><td>[^<]*2026", site.Html);
        }

        [Fact]
        public void PrintSendsTheSignHistoryAsAnExcelTable()
        {
            // A bare HttpClient carries no sign-in cookies, and the test still expects the file.
            HttpResponseMessage response = new HttpClient().GetAsync(Site.Url + Root + "LogPrint/Print.aspx?FID=BusBookWash&PK=115:915").Result;
            string body = response.Content.ReadAsStringAsync().Result;
            Assert.Equal("SignLog.xls", response.Content.Headers.ContentDisposition.FileName);
            // Without Singleline the .* parts do not cross line breaks, so the table tag, the log
            // row and L0915 must stand on one line of the body.
            Assert.Matches("<table[^>]*>.*<td>總務決行</td><td>林測試</td><td>決行</td><td>准予借車</td>.*<td>L0915</td>", body);
        }

        [Fact]
        public void SignRecordShowsTheFormAndTheStateOfEachLevel()
        {
            Site site = Open("iSignForm/Default.aspx?FID=BusBookWash&PK=115:912");
            Assert.Contains("L0912", site.Html);
            Assert.Contains("公務車預約 清單測試 12", site.Html);
            // Level 11 is signed, while level 12 is still open with an empty signer cell.
            Assert.Matches("<td>11</td><td>車輛管理員</td><td>林測試</td><td>同意</td>", site.Html);
            Assert.Matches("<td>12</td><td>總務決行</td><td>&nbsp;</td><td>未審</td>", site.Html);
        }

        [Fact]
        public void QAPageMarksItsMenuItem()
        {
            // The Q&A menu item is menubar_td7.
            Assert.Contains("id=\"menubar_td7\" class=\"current\"", Open("QA/").Html);
        }
    }
}
