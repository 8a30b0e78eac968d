<%@ Page Language="C#" AutoEventWireup="true" Inherits="UI.SignFlow.Web.Setting.PayableMember.Default" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>可報支人員設定</title>
</head>
<body>
    <form id="form1" runat="server">
        <h3>可報支人員設定</h3>
        <asp:RadioButtonList ID="rdosForm" runat="server" RepeatDirection="Horizontal" AutoPostBack="true" OnSelectedIndexChanged="rdosForm_SelectedIndexChanged" />
        <tm:MessagePanel ID="MessagePanel1" runat="server" />
        <asp:CheckBoxList ID="chksMember" runat="server" RepeatColumns="4" />
        <asp:Button ID="btnSet" runat="server" Text="設定" OnClick="btnSet_Click" />
    </form>
</body>
</html>
