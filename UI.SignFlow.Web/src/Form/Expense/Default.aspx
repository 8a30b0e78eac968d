<%@ Page Language="C#" AutoEventWireup="true" Inherits="UI.SignFlow.Web.Form.Expense._Default" %>
<%@ Register Src="~/UI.SignFlow.Web/Form/Expense/ascx/UCExpenseList.ascx" TagPrefix="uc" TagName="ExpenseList" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>核銷確認</title>
</head>
<body>
    <form id="form1" runat="server">
        <uc:ExpenseList ID="ucexpenselist" runat="server" />
    </form>
</body>
</html>
