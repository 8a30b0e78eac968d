<%@ Page Language="C#" AutoEventWireup="true" Inherits="UI.SignFlow.Web.LogPrint.Print" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>列印簽核記錄</title></head>
<body>
    <form id="form1" runat="server">
    </form>
</body>
</html>
