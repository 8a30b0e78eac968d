<%@ Page Language="C#" AutoEventWireup="true" Inherits="UI.SignFlow.Web.Action._Default" %>
<%@ Register Src="~/UI.SignFlow.Web/Action/ascx/UCLevelProgressList.ascx" TagPrefix="uc" TagName="LevelProgressList" %>
<%@ Register Src="~/UI.SignFlow.Web/Action/ascx/UCActionButton.ascx" TagPrefix="uc" TagName="ActionButton" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>表單簽核</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:HiddenField ID="url" runat="server" />
        <asp:HiddenField ID="isredirect" runat="server" />
        <asp:HiddenField ID="redirectmsg" runat="server" />
        <tm:MessagePanel ID="MessagePanel1" runat="server" />
        <table border="1">
            <tr><th>請購編號</th><td><asp:Literal ID="ltFormNumber" runat="server" /></td></tr>
            <tr><th>說明</th><td><asp:Literal ID="ltDescript" runat="server" /></td></tr>
        </table>
        <asp:PlaceHolder ID="phattach" runat="server">
            <iframe id="iatturl" runat="server" width="100%" height="300"></iframe>
        </asp:PlaceHolder>
        <uc:LevelProgressList ID="progresslist" runat="server" />
        <p>簽核意見<br /><asp:TextBox ID="txtMemo" runat="server" TextMode="MultiLine" Rows="4" Columns="60" /></p>
        <uc:ActionButton ID="actbtns" runat="server" />
    </form>
    <script type="text/javascript">
        var url = document.getElementById('url').value;
        if (document.getElementById('isredirect').value == '1') {
            alert(document.getElementById('redirectmsg').value);
            location.href = url;
        }
        var back = document.querySelector('input.back');
        if (back) back.onclick = function () { location.href = url; return false; };
    </script>
</body>
</html>
