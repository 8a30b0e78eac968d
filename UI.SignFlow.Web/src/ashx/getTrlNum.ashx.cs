/*
 * Looks up acmTrlNo in actMainTrl for the given year and number and writes a JSON object whose
 * only key, trl, holds the found value, or 0 when no row matches.
 */
namespace UI.SignFlow.Web.ashx
{
    using System.Web;
    using TM.Controller;
    
    public class getTrlNum : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            //set response header
            context.Response.ContentType = "text/plain";

            //set JSONObject
            JSONObject json = new JSONObject();

            SQLScript sql = new SQLScript();
            DBParam param = new DBParam();
            
            sql.SQL =   "SELECT acmTrlNo FROM actMainTrl WHERE acmYear = @acmYear AND acmNo = @acmNo";
            // year must parse as a short and no as an int; a missing or non-numeric value throws
            // before the query runs.
            param.Add("@acmYear", short.Parse(context.Request["year"]));
            param.Add("@acmNo", int.Parse(context.Request["no"]));
            System.Data.DataTable dt = CtrlDB.ExecQuery(sql, param);

            if (dt.Rows.Count > 0)
            {
                json.Add("trl", dt.Rows[0]["acmTrlNo"].ToString());
            }
            else
            {
                json.Add("trl", 0);
            }
            context.Response.Write(json.ToString());
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
