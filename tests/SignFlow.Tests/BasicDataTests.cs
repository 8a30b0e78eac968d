/*
 * Drives the running web site over HTTP to check the trip number handler, the controlled plan page
 * and the department manager page against the sample rows. Plain requests go through Send, while
 * the plan page is worked through a signed-in Site session that posts its form back. The plan test
 * leaves its saved plans in the database, while the manager test ends with the manager cleared, as
 * it began.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using TM.Controller;
using Xunit;

namespace SignFlow.Tests
{
    /// <summary>
    /// The trip number handler and the pages of part 002 (controlled plans, department managers), on the
    /// sample rows of stubs/data/portal.sql, accounting.sql and setting_pages.sql.
    /// </summary>
    public class BasicDataTests
    {
        private const string Extend = "UI.BasicData.Web.Extend/";

        /// <summary>
        /// A null body makes a GET and any other body, even an empty one, a form POST; the body is
        /// returned whatever the status code, so a failing page shows up as an unexpected string in
        /// the assertion rather than as an exception.
        /// </summary>
        private static string Send(string path, string body = null)
        {
            using (HttpClient client = new HttpClient())
            {
                HttpResponseMessage response = body == null ? client.GetAsync(Site.Url + path).Result
                    : client.PostAsync(Site.Url + path, new StringContent(body, Encoding.UTF8, "application/x-www-form-urlencoded")).Result;
                return response.Content.ReadAsStringAsync().Result;
            }
        }

        [Fact]
        public void TripNumberHandlerAnswersTheRecordsTripNumberOrZero()
        {
            // Record 115/7 has a trip number, which comes back as a quoted string, and record
            // 115/1 has none, which comes back as an unquoted 0.
            Assert.Equal("{\"trl\":\"T1150007\"}", Send("UI.SignFlow.Web/ashx/getTrlNum.ashx?year=115&no=7"));
            Assert.Equal("{\"trl\":0}", Send("UI.SignFlow.Web/ashx/getTrlNum.ashx?year=115&no=1"));
        }

        [Fact]
        public void SavingControlledPlansReplacesTheYearsPlansWithTheTickedOnes()
        {
            Site site = Site.SignIn("70");
            site.Get(Extend + "ControlPlan/Default.aspx");
            // Finds the posted name of the hidden plan code input whose value is P001 and appends
            // $chkFlag to it, which gives the checkbox of the same grid row; the pattern needs
            // name to come before value in the tag.
            string p001 = Regex.Match(site.Html, "name=\"([^\"]+)\\$ppc\"[^>]*value=\"P001\"").Groups[1].Value + "$chkFlag";
            string p002 = Regex.Match(site.Html, "name=\"([^\"]+)\\$ppc\"[^>]*value=\"P002\"").Groups[1].Value + "$chkFlag";
            Assert.Contains("checked", site.Input(p001));
            Assert.DoesNotContain("checked", site.Input(p002));

            // An empty value unticks P001 and "on" ticks P002 in the posted form.
            site.Click("btnSave", new Dictionary<string, string> { [p001] = "", [p002] = "on" });
            Assert.Contains("列管計畫儲存完成。", site.Html);
            Assert.Contains("checked", site.Input(p002));
            DataTable saved = CtrlDB.ExecQuery(new SQLScript { SQL = "SELECT codCodeVer, plnPlanCode FROM codControlPlanPN ORDER BY codCodeVer, plnPlanCode" });
            // The 114 row is untouched while year 115 now holds only the ticked P002, so only the
            // current year's plans are replaced.
            Assert.Equal("114:P001,115:P002", string.Join(",", saved.Rows.Cast<DataRow>().Select(r => r[0] + ":" + r[1])));
        }

        [Fact]
        public void DepartmentManagerIsSetChangedAndRemovedByTheJsonPosts()
        {
            const string Page = Extend + "DepManager/Default.aspx";
            // Each call fetches the page again, so the check sees the stored manager of the 事務組
            // row rather than the answer to the post.
            string Manager() => Regex.Match(Send(Page), "&nbsp;事務組</td>\\s*<td>([^<]*)</td>").Groups[1].Value;
            Assert.Equal("", Manager());
            Assert.Equal("{\"result\":\"1\"}", Send(Page, "mode=update&dep=11&emp=E001"));
            Assert.Equal("王小明", Manager());
            Assert.Equal("{\"result\":\"1\"}", Send(Page, "mode=update&dep=11&emp=S070"));
            Assert.Equal("設定管理員", Manager());
            Assert.Equal("{\"result\":\"1\"}", Send(Page, "mode=remove&dep=11"));
            Assert.Equal("", Manager());
            // A post without dep is refused with result 0 and an error member.
            Assert.StartsWith("{\"result\":\"0\",\"error\":", Send(Page, "mode=update&emp=E001"));
        }
    }
}
