/*
 * A small browser that test code uses to drive the running site over HTTP: it signs in, fetches
 * pages, and posts ASP.NET forms back as a browser would. Every request goes through one
 * HttpClient whose cookie container keeps the session from sign-in onwards. Read stores the last
 * response's status, final URL and body, and PostBack, Click and DoPostBack rebuild the form from
 * that stored Html. So a page must be fetched before it can be posted back.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

// The job tests share one site and database: run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Declared here so that [ModuleInitializer] can be used where the target framework lacks the
    /// attribute. The language matches it by full name, so ReadSettings runs when the test assembly
    /// loads.
    /// </summary>
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace SignFlow.Tests
{
    /// <summary>A browser for the job tests: signs in through the sign-in stand-in, gets pages and posts them back.</summary>
    public sealed class Site
    {
        /// <summary>
        /// This is null when SiteUrl is missing from App.config, and the Site constructor then
        /// throws when it builds the Uri.
        /// </summary>
        public static readonly string Url = ConfigurationManager.AppSettings["SiteUrl"];
        /// <summary>
        /// This is worked out on each access, for example "/tmp/run/mail" when SIGNFLOW_RUN is
        /// "/tmp/run", or "./mail" when the variable is unset.
        /// </summary>
        public static string MailDir => Path.Combine(Environment.GetEnvironmentVariable("SIGNFLOW_RUN") ?? ".", "mail");

        /// <summary>Reads the settings before a test touches System.Web, after which Mono no longer reads App.config.</summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void ReadSettings()
        {
            // Touching a static member of CtrlDB makes its static state build now, during module
            // load. The connection it returns is disposed straight away.
            TM.Controller.CtrlDB.DefaultSqlConnection.Dispose();
            // Referencing Url keeps the SiteUrl read from being dropped as unused.
            GC.KeepAlive(Url);
        }

        private readonly HttpClient client;
        public string Html { get; private set; }
        public Uri Location { get; private set; }
        public HttpStatusCode Status { get; private set; }

        private Site()
        {
            client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(Url) };
        }

        /// <summary>
        /// The constructor is private, so every Site starts here, already holding the session
        /// cookies set by the sign-in page.
        /// </summary>
        public static Site SignIn(string user)
        {
            Site site = new Site();
            site.Get("SignIn/Default.aspx?user=" + WebUtility.UrlEncode(user));
            return site;
        }

        public string Get(string path)
        {
            // Blocks on the response. The handler follows redirects by default, so Location ends
            // up as the final URL.
            return Read(client.GetAsync(path).Result);
        }

        /// <summary>Posts the current page's form back with its own hidden and filled fields, overridden by <paramref name="fields"/>.</summary>
        public string PostBack(IDictionary<string, string> fields)
        {
            Dictionary<string, string> form = Fields(Html);
            foreach (KeyValuePair<string, string> f in fields)
            {
                form[f.Key] = f.Value;
            }
            // Only the first <form> is used. If none matches, the group is empty and the post goes
            // to Location itself.
            Match action = Regex.Match(Html, "<form[^>]*action=\"([^\"]*)\"", RegexOptions.IgnoreCase);
            // The action is resolved against the page's own URL, not BaseAddress, and is decoded
            // because attributes carry entities such as &amp;.
            Uri target = new Uri(Location, WebUtility.HtmlDecode(action.Groups[1].Value));
            return Read(client.PostAsync(target, new FormUrlEncodedContent(form)).Result);
        }

        /// <summary>Clicks a submit button or image button by its name.</summary>
        public string Click(string name, IDictionary<string, string> fields = null)
        {
            // The caller's dictionary is copied, so it is never changed.
            Dictionary<string, string> all = new Dictionary<string, string>(fields ?? new Dictionary<string, string>());
            // Image buttons post click coordinates instead of a value, and either attribute order
            // is matched.
            if (Regex.IsMatch(Html, "type=\"image\"[^>]*name=\"" + Regex.Escape(name) + "\"|name=\"" + Regex.Escape(name) + "\"[^>]*type=\"image\""))
            {
                all[name + ".x"] = "1";
                all[name + ".y"] = "1";
            }
            else
            {
                // A submit button sends its own value. If the input isn't found, an empty value is
                // sent.
                all[name] = Attribute(Input(name), "value") ?? "";
            }
            return PostBack(all);
        }

        /// <summary>Runs a __doPostBack(target, argument) as a link button or an auto-postback list does.</summary>
        public string DoPostBack(string target, string argument = "", IDictionary<string, string> fields = null)
        {
            Dictionary<string, string> all = new Dictionary<string, string>(fields ?? new Dictionary<string, string>());
            // These override the hidden fields of the same name that Fields read from the page.
            all["__EVENTTARGET"] = target;
            all["__EVENTARGUMENT"] = argument;
            return PostBack(all);
        }

        public string Input(string name)
        {
            // Case-sensitive. Returns "" when no input has that name.
            return Regex.Match(Html, "<input[^>]*name=\"" + Regex.Escape(name) + "\"[^>]*>").Value;
        }

        private string Read(HttpResponseMessage response)
        {
            Status = response.StatusCode;
            Location = response.RequestMessage.RequestUri;
            Html = response.Content.ReadAsStringAsync().Result;
            return Html;
        }

        private static string Attribute(string tag, string name)
        {
            // The attribute must be double-quoted and preceded by whitespace, so "data-value"
            // doesn't match "value". For example, value="x&amp;y" gives "x&y", and null means the
            // attribute is absent.
            Match m = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"");
            return m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value) : null;
        }

        private static Dictionary<string, string> Fields(string html)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            foreach (Match m in Regex.Matches(html, "<input[^>]*>", RegexOptions.IgnoreCase))
            {
                string type = (Attribute(m.Value, "type") ?? "text").ToLowerInvariant();
                string name = Attribute(m.Value, "name");
                // Buttons are left out because only the clicked one is posted, and Click adds it.
                if (name == null || type == "submit" || type == "image" || type == "button") continue;
                // "checked" is searched anywhere in the tag. For an input sharing a name, a later
                // checked one overwrites an earlier one.
                if ((type == "checkbox" || type == "radio") && !m.Value.Contains("checked")) continue;
                // A ticked box with no value posts "on", as browsers do.
                form[name] = Attribute(m.Value, "value") ?? (type == "checkbox" || type == "radio" ? "on" : "");
            }
            foreach (Match m in Regex.Matches(html, "<select[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
            {
                // The value lands in group 1 or group 2 depending on attribute order, and the
                // concatenation below picks whichever matched.
                Match selected = Regex.Match(m.Groups[2].Value, "<option[^>]*selected[^>]*value=\"([^\"]*)\"|<option[^>]*value=\"([^\"]*)\"[^>]*selected");
                Match first = Regex.Match(m.Groups[2].Value, "<option[^>]*value=\"([^\"]*)\"");
                // With nothing selected, the first option is posted, as a browser would.
                Match pick = selected.Success ? selected : first;
                if (pick.Success) form[WebUtility.HtmlDecode(m.Groups[1].Value)] = WebUtility.HtmlDecode(pick.Groups[1].Value + pick.Groups[2].Value);
            }
            foreach (Match m in Regex.Matches(html, "<textarea[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</textarea>", RegexOptions.Singleline))
            {
                // The newline right after <textarea> is not part of the value in HTML, so it is
                // trimmed.
                form[WebUtility.HtmlDecode(m.Groups[1].Value)] = WebUtility.HtmlDecode(m.Groups[2].Value.TrimStart('\r', '\n'));
            }
            return form;
        }
    }
}
