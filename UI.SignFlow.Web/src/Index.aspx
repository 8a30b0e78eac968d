<%@ Page Language="C#" AutoEventWireup="true" Inherits="UI.SignFlow.Web.Default" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>簽核系統</title></head>
<body>
    <form id="form1" runat="server">
    </form>
</body>
</html>
