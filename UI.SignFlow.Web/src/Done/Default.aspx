<%@ Page Language="C#" AutoEventWireup="true" Inherits="UI.SignFlow.Web.Done._Default" %>
<%@ Register Src="~/UI.SignFlow.Web/ascx/UCMenuBar.ascx" TagPrefix="uc" TagName="MenuBar" %>
<%@ Register Src="~/UI.SignFlow.Web/Done/ascx/UCDoneList.ascx" TagPrefix="uc" TagName="List" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>已辦事項</title></head>
<body>
    <form id="form1" runat="server">
        <uc:MenuBar ID="menubar" runat="server" />
        <p>
            表單：<asp:DropDownList ID="cboForm" runat="server" />
            編號：<asp:TextBox ID="txtFN" runat="server" />
            承辦人：<asp:TextBox ID="txtWorkUser" runat="server" />
            說明：<asp:TextBox ID="txtDescript" runat="server" />
            <asp:Button ID="btnFilter" runat="server" Text="查詢" OnClick="btnFilter_Click" />
            <asp:Button ID="btnClrFilter" runat="server" Text="清除條件" OnClick="btnClrFilter_Click" />
        </p>
        <uc:List ID="ucdonelist" runat="server" />
    </form>
</body>
</html>
