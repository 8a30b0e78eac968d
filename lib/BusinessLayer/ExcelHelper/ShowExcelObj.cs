/*
 * Turns a DataTable into an HTML table and sends it to the browser as a spreadsheet download. The
 * header row holds the column names and each data row becomes one tr, with every text
 * HTML-encoded. The whole markup is built in memory before the response is touched. The response
 * is then cleared, written once and ended.
 */
using System.Data;
using System.Text;
using System.Web;

namespace ExcelHelper
{
    /// <summary>
    /// 將資料表以 Excel 檔（HTML 表格）下載。
    /// </summary>
    public static class ShowExcelObj
    {
        /// <summary>
        /// 送出 Table 為下載檔 FileName，並結束回應；Options 為版面選項，此處不使用。
        /// </summary>
        public static void ShowExcel(DataTable Table, string FileName, params object[] Options)
        {
            StringBuilder html = new StringBuilder();
            html.Append("<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" /></head><body><table border=\"1\"><tr>");
            foreach (DataColumn column in Table.Columns)
            {
                html.Append("<th>").Append(HttpUtility.HtmlEncode(column.ColumnName)).Append("</th>");
            }
            html.Append("</tr>");
            foreach (DataRow row in Table.Rows)
            {
                html.Append("<tr>");
                foreach (object value in row.ItemArray)
                {
                    // DBNull.ToString() yields an empty string, so null fields become empty cells.
                    html.Append("<td>").Append(HttpUtility.HtmlEncode(value.ToString())).Append("</td>");
                }
                html.Append("</tr>");
            }
            html.Append("</table></body></html>");

            HttpResponse response = HttpContext.Current.Response;
            response.Clear();
            response.ContentType = "application/vnd.ms-excel";
            response.ContentEncoding = Encoding.UTF8;
            response.AddHeader("Content-Disposition", "attachment; filename=" + FileName);
            response.Write(html.ToString());
            // Response.End stops the request here, so code placed after the ShowExcel call in the
            // caller does not run.
            response.End();
        }
    }
}
