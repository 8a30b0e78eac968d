<%@ Page Language="C#" AutoEventWireup="true" Inherits="UI.SignFlow.Web.Form.Payable._Default" %>
<%@ Register Src="~/UI.SignFlow.Web/Form/Payable/ascx/UCPayableList.ascx" TagPrefix="uc" TagName="PayableList" %>
<%@ Register Src="~/UI.SignFlow.Web/Form/Payable/ascx/UCDisPayableList.ascx" TagPrefix="uc" TagName="DisPayableList" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>報支作業</title>
    <style type="text/css">.current { font-weight: bold; }</style>
</head>
<body>
    <form id="form1" runat="server">
        <asp:HiddenField ID="ShowButton" runat="server" />
        <table>
            <tr>
                <td id="td1" runat="server"><a id="a1" runat="server">待報支</a></td>
                <td id="td2" runat="server"><a id="a2" runat="server">報支中</a></td>
            </tr>
        </table>
        <asp:Panel ID="filter" runat="server">
            表單 <asp:DropDownList ID="cboForm" runat="server" />
            請購編號 <asp:TextBox ID="txtFN" runat="server" />
            <asp:Button ID="btnFilter" runat="server" Text="篩選" OnClick="btnFilter_Click" />
            <asp:Button ID="btnClrFilter" runat="server" Text="清除篩選" OnClick="btnClrFilter_Click" />
        </asp:Panel>
        <tm:MessagePanel ID="MessagePanel1" runat="server" />
        <uc:PayableList ID="ucpayablelist" runat="server" />
        <uc:DisPayableList ID="ucdispayablelist" runat="server" />
    </form>
</body>
</html>
