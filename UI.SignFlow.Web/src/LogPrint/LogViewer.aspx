<%@ Page Language="C#" AutoEventWireup="true" Inherits="UI.SignFlow.Web.LogPrint.LogViewer" %>
<%@ Register Src="~/UI.SignFlow.Web/LogPrint/ascx/UCLogListDetail.ascx" TagPrefix="uc" TagName="Detail" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>簽核記錄</title></head>
<body>
    <form id="form1" runat="server">
        <uc:Detail ID="ucloglistdtl" runat="server" />
    </form>
</body>
</html>
