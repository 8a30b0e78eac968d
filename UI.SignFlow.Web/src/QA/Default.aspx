<%@ Page Language="C#" AutoEventWireup="true" Inherits="UI.SignFlow.Web.QA.Default" %>
<%@ Register Src="~/UI.SignFlow.Web/ascx/UCMenuBar.ascx" TagPrefix="uc" TagName="MenuBar" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>問與答</title></head>
<body>
    <form id="form1" runat="server">
        <uc:MenuBar ID="menubar" runat="server" />
        <h3>問與答</h3>
        <dl>
            <dt>問：待辦事項與待進件事項有何不同？</dt>
            <dd>答：待辦事項是目前停在您簽核關卡的表單；待進件事項是稍後才會送到您關卡的表單。</dd>
            <dt>問：如何查看或列印一張表單的簽核歷程？</dt>
            <dd>答：請至「簽核記錄」查詢表單，按「檢視」或「列印」。</dd>
        </dl>
    </form>
</body>
</html>
