<%@ Page Language="C#" AutoEventWireup="true" Inherits="UI.SignFlow.Web.Form.Retrieve.Default" %>
<%@ Register Src="~/UI.SignFlow.Web/Form/Retrieve/ascx/UCRetrieveList.ascx" TagPrefix="uc" TagName="RetrieveList" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>決行抽回</title>
</head>
<body>
    <form id="form1" runat="server">
        <uc:RetrieveList ID="ucretrievelist" runat="server" />
    </form>
</body>
</html>
