<%@ Page Language="C#" AutoEventWireup="true" Inherits="UI.SignFlow.Web.iSignForm.Default" %>
<%@ Register Src="~/UI.SignFlow.Web/iSignForm/ascx/UCSignRec.ascx" TagPrefix="uc" TagName="SignRec" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>簽核記錄</title></head>
<body>
    <form id="form1" runat="server">
        <p>編號：<asp:Literal ID="ltFormNumber" runat="server" /></p>
        <p>說明：<asp:Literal ID="ltDescript" runat="server" /></p>
        <uc:SignRec ID="ucsignrec" runat="server" />
    </form>
</body>
</html>
