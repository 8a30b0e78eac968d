/*
 * Paging bar driven by the query string. CurrentPageIndex reads the page number from the URL, and
 * BeginRowID and EndRowID give the row range for the caller's query. Rendering writes a summary
 * plus first, previous, numbered, next and last links, each rebuilding the current query with a
 * new page. RecordCount must be set before rendering.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using TM.Controller;

namespace TM.ServerControl
{
    /// <summary>
    /// 分頁區塊：頁碼取自網址參數 PageIndexParameterName；只有一頁或沒有資料時不輸出。
    /// </summary>
    public class PagerStyle1 : WebControl
    {
        public PagerStyle1() : base(HtmlTextWriterTag.Div)
        {
            PageSize = 10;
            PageIndexParameterName = "Page";
        }

        public int PageSize { get; set; }

        public string PageIndexParameterName { get; set; }

        /// <summary>全部筆數，決定頁數與是否顯示。</summary>
        public int RecordCount { get; set; }

        /// <summary>目前頁碼（由 1 起）。</summary>
        public int CurrentPageIndex
        {
            get
            {
                int index;
                // Missing, non-numeric, zero or negative values all give 1; a number past the last
                // page is returned as it is.
                return int.TryParse(HttpContext.Current.Request.QueryString[PageIndexParameterName], out index) && index > 1 ? index : 1;
            }
        }

        /// <summary>目前頁第一筆的列號（由 1 起，含）。</summary>
        public int BeginRowID
        {
            // For example, page 3 with PageSize 10 gives rows 21 to 30; EndRowID can exceed
            // RecordCount on the last page.
            get { return (CurrentPageIndex - 1) * PageSize + 1; }
        }

        /// <summary>目前頁最後一筆的列號（含）。</summary>
        public int EndRowID
        {
            get { return CurrentPageIndex * PageSize; }
        }

        private int PageCount
        {
            // Ceiling division: 25 records at 10 per page give (25+9)/10 = 3 pages, and 0 records
            // give 0, so nothing renders.
            get { return (RecordCount + PageSize - 1) / PageSize; }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            if (PageCount > 1)
            {
                base.Render(writer);
            }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            int current = CurrentPageIndex;
            int last = PageCount;
            writer.Write("共 " + RecordCount + " 筆，第 " + current + " / " + last + " 頁 ");
            RenderLink(writer, 1, "第一頁", current > 1);
            RenderLink(writer, current - 1, "上一頁", current > 1);
            // Shows up to ten page numbers starting five before the current page, shifted left
            // near the end. With 20 pages: current 3 gives 1..10, current 12 gives 7..16, and
            // current 19 gives min(14, 11) = 11, so 11..20.
            int first = Math.Max(1, Math.Min(current - 5, last - 9));
            for (int page = first; page <= Math.Min(last, first + 9); page++)
            {
                RenderLink(writer, page, page.ToString(), page != current);
            }
            RenderLink(writer, current + 1, "下一頁", current < last);
            RenderLink(writer, last, "最末頁", current < last);
        }

        private void RenderLink(HtmlTextWriter writer, int page, string text, bool enabled)
        {
            if (!enabled)
            {
                writer.Write("<span>" + text + "</span> ");
                return;
            }
            WebParam param = new WebParam();
            // Starting from the current query keeps other parameters such as filters; Add then
            // replaces the existing page parameter.
            param.UseCurrent();
            param.Add(PageIndexParameterName, page);
            // The link is relative ("?..."), so it stays on the current page path; it is
            // attribute-encoded because the query can contain &.
            writer.Write("<a href=\"" + HttpUtility.HtmlAttributeEncode("?" + param) + "\">" + text + "</a> ");
        }
    }
}
