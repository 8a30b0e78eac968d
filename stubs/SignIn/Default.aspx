<%-- Stand-in for the portal's sign-in: lists the users of sysBaseUser and signs the chosen one in
     (Default.aspx?user=PK_usrNo), then goes to the start page of the sign-off site. --%>
<%@ Page Language="C#" %>
<%@ Import Namespace="System.Data" %>
<%@ Import Namespace="TM.Controller" %>
<%@ Import Namespace="Sys.BusinessLayer.Info" %>
<script runat="server">
    protected DataTable Users;

    protected void Page_Load(object sender, EventArgs e)
    {
        SQLScript script = new SQLScript();
        DBParam param = new DBParam();
        script.SQL = "SELECT U.PK_usrNo, U.payCode, U.usrYear, ISNULL(PN.payName, U.payCode) AS payName";
        script.SQL = "FROM sysBaseUser U LEFT JOIN basPayName PN ON U.payCode = PN.payCode";
        int userSysNo;
        bool chosen = int.TryParse(Request["user"], out userSysNo);
        if (chosen)
        {
            script.SQL = "WHERE U.PK_usrNo = @PK_usrNo";
            param.Add("@PK_usrNo", userSysNo);
        }
        script.SQL = "ORDER BY U.PK_usrNo";
        Users = CtrlDB.ExecQuery(script, param);

        if (chosen && Users.Rows.Count == 1)
        {
            DataRow user = Users.Rows[0];
            SysSessions.SignIn(Convert.ToInt32(user["PK_usrNo"]), user["payCode"].ToString(), user["payName"].ToString(),
                Convert.ToInt32(user["usrYear"]));
            Response.Redirect("~/UI.SignFlow.Web/Index.aspx");
        }
    }
</script>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>登入</title>
</head>
<body>
    <h3>請選擇登入人員</h3>
    <ul>
    <% foreach (DataRow row in Users.Rows) { %>
        <li><a href="?user=<%= row["PK_usrNo"] %>"><%= HttpUtility.HtmlEncode(row["payName"]) %> (<%= HttpUtility.HtmlEncode(row["payCode"]) %>)</a></li>
    <% } %>
    </ul>
</body>
</html>
