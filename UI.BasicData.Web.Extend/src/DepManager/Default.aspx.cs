/*
 * Assigns a manager to each department, and also answers Ajax posts that change those assignments.
 * For a post with mode "update", Page_PreInit inserts or updates the department's row in
 * codDepMgr; for mode "remove", it deletes that row. In both cases it writes a JSON result and
 * ends the response before the page renders. Otherwise, Page_Load lists every department with its
 * current manager in the repeater and fills the radio list with the staff who can be chosen.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using TM.Controller;

namespace UI.BasicData.Web.Extend.DepManager
{
    public class _Default : System.Web.UI.Page
    {
        protected HtmlForm form1;
        protected Repeater rpt;
        protected TM.ServerControl.MessagePanel MessagePanel1;
        protected RadioButtonList rdos;

        protected void Page_PreInit(object sender, EventArgs e)
        {
            // Ajax Request
            if (!IsPostBack)
            {
                // 儲存
                if (Request.Form["mode"] == "update")
                {
                    string dep = Request.Form["dep"];
                    string emp = Request.Form["emp"];

                    SQLScript script = new SQLScript();

                    script.SQL = "";
                    // Updates the department's manager when a row already exists and inserts one
                    // otherwise, so this path keeps a single manager row per department.
                    script.SQL = "IF(SELECT COUNT(*) FROM codDepMgr WHERE dptCode = @dptCode) > 0";
                    script.SQL = "\tBEGIN";
                    script.SQL = "\t\tUPDATE codDepMgr SET payCode = @payCode WHERE dptCode = @dptCode";
                    script.SQL = "\tEND";
                    script.SQL = "ELSE";
                    script.SQL = "\tBEGIN";
                    // Values are given by position: department code first, then employee code.
                    script.SQL = "\t\tINSERT INTO codDepMgr SELECT @dptCode, @payCode";
                    script.SQL = "\tEND";

                    DBParam param = new DBParam();
                    param.Add("@dptCode", dep);
                    param.Add("@payCode", emp);

                    JSONObject json = new JSONObject();
                    try
                    {
                        CtrlDB.ExecNonQuery(script, param);
                        json.Add("result", "1");
                    }
                    catch (Exception ex)
                    {
                        // A failure comes back as result "0" with the exception message instead of
                        // an error page; success returns result "1".
                        json.Add("result", "0");
                        json.Add("error", ex.Message);
                    }

                    Response.Write(json.ToString());
                    // Response.End stops the request here, so Page_Load and page rendering do not
                    // run for an Ajax call.
                    Response.End();
                }
                // 清除
                else if (Request["mode"] == "remove")
                {
                    string dep = Request.Form["dep"];

                    string sql = "DELETE FROM codDepMgr WHERE dptCode = @dptCode";
                    DBParam param = new DBParam();
                    param.Add("@dptCode", dep);

                    JSONObject json = new JSONObject();
                    try
                    {
                        CtrlDB.ExecNonQuery(sql, param);
                        json.Add("result", "1");
                    }
                    catch (Exception ex)
                    {
                        json.Add("result", "0");
                        json.Add("error", ex.Message);
                    }

                    Response.Write(json.ToString());
                    Response.End();
                }
            }
        }
        protected void Page_Load(object sender, System.EventArgs e)
        {
            if (!IsPostBack)
            {
                LoadOnDefault();
            }
        }
        /// <summary>
        /// 頁面初始化動作
        /// </summary>
        private void LoadOnDefault()
        {
            SQLScript script = new SQLScript();

            // REPLICATE indents each name by its level; for example, dptLevel 2 puts two &nbsp;
            // before the name. Departments without a manager still appear, with an empty payName.
            script.SQL = "SELECT DN.dptCode, REPLICATE('&nbsp;',dptLevel) + dptName AS dptName";
            script.SQL = ",payCode,ISNULL((SELECT payName FROM basPayName WHERE payCode = DM.payCode),'') AS payName";
            script.SQL = "FROM codDepartName DN LEFT JOIN codDepMgr DM";
            script.SQL = "ON DN.dptCode = DM.dptCode";

            this.rpt.DataSource = CtrlDB.ExecQuery(script);
            this.rpt.DataBind();

            script.Clear();
            // Selects staff with payKind '1' who also have a sysBaseUser row; the GROUP BY
            // collapses duplicate rows that the user join could produce.
            script.SQL = "SELECT PN.payCode";
            // When the employee's department is found, the label becomes 【department】name;
            // otherwise it is the bare name.
            script.SQL = ",+(CASE ISNULL(DN.dptCode,'')";
            script.SQL = "\tWHEN '' THEN PN.payName";
            script.SQL = "\tELSE '【'+(SELECT dptName FROM codDepartName WHERE dptCode = PN.dptCode)+'】' + payName";
            script.SQL = "END) AS payName";
            script.SQL = "FROM basPayName PN JOIN sysBaseUser U";
            script.SQL = "\tON PN.payCode = U.payCode";
            script.SQL = "LEFT JOIN codDepartName DN";
            script.SQL = "\tON PN.dptCode = DN.dptCode";
            script.SQL = "WHERE PN.payKind = '1'";
            script.SQL = "GROUP BY PN.payCode, payName, DN.dptCode, PN.dptCode";

            DataTable dt = CtrlDB.ExecQuery(script);

            // rdos
            if (dt.Rows.Count > 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    // Each radio item shows the labelled name and uses payCode as its value.
                    this.rdos.Items.Add(new System.Web.UI.WebControls.ListItem(row["payName"].ToString(), row["payCode"].ToString()));
                }
            }
            else
            {
                // With no selectable staff, the list stays empty and the message asks for
                // personnel data to be created first.
                this.MessagePanel1.Show("尚無任何人員可設定，請先建立人員資料。", TM.ServerControl.MessagePanelIcon.Secondary);
            }
        }
    }
}
