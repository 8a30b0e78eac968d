<%@ Page Language="C#" AutoEventWireup="true" Inherits="UI.BasicData.Web.Extend.ControlPlan._Default" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>列管計畫設定</title>
</head>
<body>
    <form id="form1" runat="server">
        <h3>列管計畫設定</h3>
        <tm:MessagePanel ID="MessagePanel1" runat="server" />
        <asp:PlaceHolder ID="container" runat="server">
            <asp:GridView ID="grid" runat="server" AutoGenerateColumns="false">
                <Columns>
                    <asp:TemplateField HeaderText="列管">
                        <ItemTemplate>
                            <asp:CheckBox ID="chkFlag" runat="server" Checked='<%# Convert.ToBoolean(Eval("checked")) %>' />
                            <asp:HiddenField ID="ccv" runat="server" Value='<%# Eval("codCodeVer") %>' />
                            <asp:HiddenField ID="ppc" runat="server" Value='<%# Eval("plnPlanCode") %>' />
                        </ItemTemplate>
                    </asp:TemplateField>
                    <asp:BoundField DataField="plnPlanCode" HeaderText="計畫代碼" />
                    <asp:BoundField DataField="plnPlanName" HeaderText="計畫名稱" />
                    <asp:BoundField DataField="ppcName" HeaderText="計畫類別" />
                </Columns>
            </asp:GridView>
            <asp:Button ID="btnSave" runat="server" Text="儲存" OnClick="btnSave_Click" />
        </asp:PlaceHolder>
    </form>
</body>
</html>
