/*
 * Checks TM library behaviours the pages depend on: SQLScript line joining, GridCtrl.ToTable
 * column typing, PagerStyle1 row ranges and links, and WebParam query building. The pager and
 * WebParam read the query string from HttpContext.Current, which Request installs before each
 * check. None of these tests talk to the running site.
 */
using System;
using System.Data;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using TM.Controller;
using TM.ServerControl;
using Xunit;

namespace SignFlow.Tests
{
    /// <summary>
    /// Rules of the TM framework that the pages rely on and that would break without an error.
    /// </summary>
    public class TMTests
    {
        /// <summary>
        /// Each call replaces the context, so later reads see only the newest query.
        /// </summary>
        private static void Request(string query)
        {
            HttpContext.Current = new HttpContext(new HttpRequest("Default.aspx", "http://127.0.0.1/Todo/Default.aspx", query), new HttpResponse(new StringWriter()));
        }

        [Fact]
        public void SQLScriptKeepsEachAppendedLineOnItsOwnLine()
        {
            SQLScript script = new SQLScript();
            script.SQL = "SELECT 1 --first";
            // Clear must drop the first text, so only the two later assignments remain.
            script.Clear();
            script.SQL = "SELECT A --comment";
            // Each assignment becomes its own line. If the lines were joined on one line,
            // "--comment" would turn "FROM T" into comment text.
            script.SQL = "FROM T";
            Assert.Equal(new[] { "SELECT A --comment", "FROM T" }, script.ToString().TrimEnd('\n').Split('\n'));
        }

        /// <summary>
        /// Each row gets controls whose IDs match the ComparisonTable entries below.
        /// </summary>
        private class RowTemplate : ITemplate
        {
            public void InstantiateIn(Control container)
            {
                container.Controls.Add(new HiddenField { ID = "FID" });
                container.Controls.Add(new TextBox { ID = "Num" });
                container.Controls.Add(new CheckBox { ID = "chkFlag" });
                container.Controls.Add(new Literal { ID = "ltName" });
            }
        }

        [Fact]
        public void GridToTableTypesEachColumnFromTheNamedControl()
        {
            GridView grid = new GridView { AutoGenerateColumns = false };
            grid.Columns.Add(new TemplateField { ItemTemplate = new RowTemplate() });
            DataTable source = new DataTable();
            source.Columns.Add("x");
            source.Rows.Add("a");
            source.Rows.Add("b");
            CtrlWebControl.GridCtrl.SetDataSourceAndBind(ref grid, source);
            // " 12 " must come back as the integer 12, an empty box as DBNull, and "2023:15" as
            // unchanged text.
            string[][] posted = { new[] { "Payment0", " 12 ", "2023:15" }, new[] { "Advance", "", "乙" } };
            for (int i = 0; i < 2; i++)
            {
                ((HiddenField)grid.Rows[i].FindControl("FID")).Value = posted[i][0];
                ((TextBox)grid.Rows[i].FindControl("Num")).Text = posted[i][1];
                ((Literal)grid.Rows[i].FindControl("ltName")).Text = posted[i][2];
            }
            ((CheckBox)grid.Rows[0].FindControl("chkFlag")).Checked = true;

            ComparisonTable ct = new ComparisonTable();
            ct.Add("FormID", "FID", DataType.Varchar);
            ct.Add("Amount", "Num", DataType.Int32);
            ct.Add("checked", "chkFlag", DataType.Bool);
            // No type is given, so Name stays text.
            ct.Add("Name", "ltName");
            DataTable table = CtrlWebControl.GridCtrl.ToTable(ref grid, ct);

            Assert.Equal(2, table.Rows.Count);
            Assert.Equal(typeof(int), table.Columns["Amount"].DataType);
            Assert.Equal(12, table.Rows[0]["Amount"]);
            Assert.Equal(DBNull.Value, table.Rows[1]["Amount"]);
            Assert.Equal("Advance", table.Rows[1]["FormID"]);
            Assert.Equal("乙", table.Rows[1]["Name"]);
            // Only row 0's box was ticked, so exactly one row matches, and it holds row 0's name.
            DataRow[] ticked = table.Select("checked = true");
            Assert.Equal("2023:15", Assert.Single(ticked)["Name"]);
        }

        [Fact]
        public void PagerGivesTheInclusiveRowRangeAndLinksKeepTheQuery()
        {
            PagerStyle1 pager = new PagerStyle1 { PageSize = 20, PageIndexParameterName = "pg" };
            Request("x=a&pg=3");
            // Page 3 of 20-row pages: (3 - 1) * 20 + 1 = 41 through 3 * 20 = 60.
            Assert.Equal(41, pager.BeginRowID);
            Assert.Equal(60, pager.EndRowID);
            Assert.Equal(3, pager.CurrentPageIndex);

            // 41 rows make 3 pages. The link back to page 2 keeps x=a, with & written as &amp;.
            pager.RecordCount = 41;
            StringWriter html = new StringWriter();
            pager.RenderControl(new HtmlTextWriter(html));
            Assert.Contains("href=\"?x=a&amp;pg=2\"", html.ToString());

            pager.RecordCount = 20;
            html = new StringWriter();
            pager.RenderControl(new HtmlTextWriter(html));
            // 20 rows fit on one page, so the pager renders nothing.
            Assert.Equal("", html.ToString());

            // Same pager object, new request: the range is read from the current query, and a
            // non-numeric pg falls back to page 1.
            Request("x=a&pg=abc");
            Assert.Equal(1, pager.BeginRowID);
            Assert.Equal(20, pager.EndRowID);
        }

        [Fact]
        public void WebParamReplacesKeysAndEncodesValuesOnceMore()
        {
            Request("MenuID=M1&pg=4&FN=" + HttpUtility.UrlEncode("A+B 甲"));
            WebParam current = new WebParam();
            current.UseCurrent();
            // An existing key is replaced in place, so the order and the other values stay as they
            // came.
            current.Add("pg", 1);
            Assert.Equal("MenuID=M1&pg=1&FN=" + HttpUtility.UrlEncode("A+B 甲"), current.ToString());

            // The keys asserted below show that this constructor carries MenuID over from the
            // request but not pg or FN.
            WebParam fresh = new WebParam(true);
            string preEncoded = HttpUtility.UrlEncode("50% off");
            fresh.Add("FN", preEncoded);
            fresh.Add("PK", "2023:15");
            var read = HttpUtility.ParseQueryString(fresh.ToString());
            Assert.Equal(new[] { "MenuID", "FN", "PK" }, read.AllKeys);
            // The value is encoded once more, so after ParseQueryString decodes once it still
            // needs one more decode to read "50% off".
            Assert.Equal("50% off", HttpUtility.UrlDecode(read["FN"]));
            Assert.Equal("2023:15", read["PK"]);
        }
    }
}
