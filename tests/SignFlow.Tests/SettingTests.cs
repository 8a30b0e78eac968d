/*
 * Exercises the settings pages as users 70 to 72, each test signing in afresh and then checking
 * the effect elsewhere: on the sign-off page, in the to-do list, on the payable page or straight
 * in the database through CtrlDB. Handler posts url-encoded bodies to the level member .ashx
 * endpoints with a new HttpClient that carries no session. Level is the query fragment that names
 * the form and level value for every handler call. Each test changes shared fixture data, so its
 * later assertions depend on its earlier steps.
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
    /// The settings pages and the level member handlers, used on level 01 of the form PaymentRecord (record
    /// S0701) by the users 70 to 72 of stubs/data/setting_pages.sql.
    /// </summary>
    public class SettingTests
    {
        private const string Setting = "UI.SignFlow.Web/Setting/";
        /// <summary>
        /// Starts with "&amp;", so it is appended after the "kind=…" pair.
        /// </summary>
        private const string Level = "&f=PaymentRecord&v=1";

        /// <summary>Posts to a level member handler as the page's script does.</summary>
        private static string Handler(string name, string body)
        {
            // One client per call, disposed afterwards; .Result blocks until the response is read.
            using (HttpClient client = new HttpClient())
            {
                StringContent content = new StringContent(body, Encoding.UTF8, "application/x-www-form-urlencoded");
                // Returns the raw response body, which the tests compare as JSON text.
                return client.PostAsync(Site.Url + Setting + "LevelMember/ashx/" + name, content).Result.Content.ReadAsStringAsync().Result;
            }
        }

        [Fact]
        public void SavedLevelButtonsAreTheSignOffPagesButtonsWithTheirUrls()
        {
            Site site = Site.SignIn("70");
            site.Get(Setting + "LevelButtonSetting/Default.aspx?FID=PaymentRecord&VID=1");
            // Each button row has a hidden hdnActID that holds the action id. The regex captures
            // the row's control prefix before "$hdnActID" so that the row's other fields can be
            // named, and it needs name to come before value in the tag.
            string approve = Regex.Match(site.Html, "name=\"([^\"]+)\\$hdnActID\"[^>]*value=\"Approve\"").Groups[1].Value;
            string decide = Regex.Match(site.Html, "name=\"([^\"]+)\\$hdnActID\"[^>]*value=\"DECIDE\"").Groups[1].Value;
            // Sort codes 1 and 2 put DECIDE before Approve; the two URLs go to the first and third
            // success fields.
            site.Click("btnSave", new Dictionary<string, string>
            {
                [approve + "$txtChecked"] = "on",
                [approve + "$txtDispBtnText"] = "核可",
                [approve + "$txtAfterExecSuccUrl"] = "UI.SignFlow.Web/Procs/ToConfirmable/Default.aspx",
                [approve + "$txtAfterExecSuccUrl3"] = "UI.SignFlow.Web/MailNotify/ToFirst/Default.aspx",
                [approve + "$txtSortCode"] = "2",
                [decide + "$txtChecked"] = "on",
                [decide + "$txtSortCode"] = "1",
            });
            Assert.Contains("儲存設定成功。", site.Html);

            // Opens the sign-off page with the computed check code, so its buttons reflect the
            // saved settings.
            site = SignOffTests.Open("70", "PaymentRecord", "115:701", "1");
            IEnumerable<string> buttons = Regex.Matches(site.Html, "name=\"actbtns\\$(\\w+)\" value=\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value + "=" + m.Groups[2].Value);
            // The back button follows the saved buttons in sort order, each carrying its saved
            // label.
            Assert.Equal("DECIDE=決行,Approve=核可,back=回上頁", string.Join(",", buttons));
            DBParam param = new DBParam("@FormID", "PaymentRecord");
            param.Add("@ActID", "Approve");
            // Rows[0] throws when no row was saved for Approve.
            DataRow urls = CtrlDB.ExecQuery("SELECT URL_A1, URL_A2, URL_B, URL_C FROM sfwLevelButtonSet WHERE FormID = @FormID AND ActID = @ActID", param).Rows[0];
            // The first URL went to URL_A1 and the third to URL_C, while URL_A2 and URL_B stay
            // empty and join as ",,".
            Assert.Equal("UI.SignFlow.Web/Procs/ToConfirmable/Default.aspx,,,UI.SignFlow.Web/MailNotify/ToFirst/Default.aspx", string.Join(",", urls.ItemArray));
        }

        [Fact]
        public void LevelMembersAreReplacedPerKindAndTheToDoListFollowsThem()
        {
            Site site = Site.SignIn("70");
            site.Get(Setting + "LevelMember/?FID=PaymentRecord");
            Assert.Contains("付款紀錄審核", site.Html);
            Assert.Contains("value=\"S071\"", site.Html);

            // Each call replaces the members of one kind on this level.
            Assert.Equal("{\"success\":\"1\"}", Handler("Manager.ashx", "kind=1" + Level + "&members=S071"));
            Handler("Manager.ashx", "kind=2" + Level + "&members=S070,S072");
            Handler("Manager.ashx", "kind=3" + Level + "&members=S072");
            // The second kind=2 call replaces S070,S072 with S070 alone.
            Handler("Manager.ashx", "kind=2" + Level + "&members=S070");
            Assert.Equal("[{\"member\":\"S071\"}]", Handler("GetSettedMember.ashx", "kind=1" + Level));
            Assert.Equal("[{\"member\":\"S070\"}]", Handler("GetSettedMember.ashx", "kind=2" + Level));
            Assert.Equal("[{\"member\":\"S072\"}]", Handler("GetSettedMember.ashx", "kind=3" + Level));
            // A kind that was never set gives an empty body, while a kind that was cleared gives
            // "[]".
            Assert.Equal("", Handler("GetSettedMember.ashx", "kind=4" + Level));
            // Once kind 1 holds S071, user 71 sees S0701 in the to-do list.
            Assert.Contains("<td>S0701</td>", Site.SignIn("71").Get("UI.SignFlow.Web/Todo/"));

            // An empty members value clears the kind and still reports success.
            Assert.Equal("{\"success\":\"1\"}", Handler("Manager.ashx", "kind=1" + Level + "&members="));
            Assert.Equal("[]", Handler("GetSettedMember.ashx", "kind=1" + Level));
            Assert.DoesNotContain("<td>S0701</td>", Site.SignIn("71").Get("UI.SignFlow.Web/Todo/"));
        }

        [Fact]
        public void PayableMembersSetForAFormGetThePayableRight()
        {
            Site payer = Site.SignIn("72");
            // Before any payable member is set, user 72 is refused.
            Assert.Contains("您沒有權限執行報支", payer.Get("UI.SignFlow.Web/Form/Payable/"));

            Site site = Site.SignIn("70");
            site.Get(Setting + "PayableMember/Default.aspx?FID=PaymentRecord");
            Assert.Contains("【付款紀錄】流程尚未設定可報支人員", site.Html);
            // The checkbox name carries an index, so it is found by its S072 value.
            string box = Regex.Match(site.Html, "name=\"(chksMember\\$\\d+)\" value=\"S072\"").Groups[1].Value;
            site.Click("btnSet", new Dictionary<string, string> { [box] = "S072" });
            Assert.Contains("付款紀錄的可報支人員儲存成功。", site.Html);
            Assert.Contains("checked", site.Input(box));
            // The payer's existing session sees the new right without signing in again.
            Assert.DoesNotContain("您沒有權限執行報支", payer.Get("UI.SignFlow.Web/Form/Payable/"));
        }
    }
}
