<%@ Page Language="C#" AutoEventWireup="true" Inherits="UI.SignFlow.Web.Setting.LevelButtonSetting.Default" %>
<%@ Import Namespace="NCDR.SignFlow.DataAccessLayer.ColumnModel" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>關卡按鈕設定</title>
</head>
<body>
    <form id="form1" runat="server">
        <h3>關卡按鈕設定</h3>
        <asp:RadioButtonList ID="rdosForm" runat="server" RepeatDirection="Horizontal" AutoPostBack="true" OnSelectedIndexChanged="rdosForm_SelectedIndexChanged" />
        <asp:DropDownList ID="cboLevelSwitch" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cboLevelSwitch_SelectedIndexChanged" />
        <asp:GridView ID="grid" runat="server" AutoGenerateColumns="false" OnRowCommand="grid_RowCommand">
            <Columns>
                <asp:TemplateField HeaderText="啟用">
                    <ItemTemplate>
                        <asp:CheckBox ID="txtChecked" runat="server" Checked='<%# Convert.ToBoolean(Eval("IsChecked")) %>' />
                        <asp:HiddenField ID="hdnActID" runat="server" Value='<%# Eval("ActID") %>' />
                    </ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField HeaderText="動作">
                    <ItemTemplate><asp:Literal ID="ltActName" runat="server" Text='<%# Eval("ActName") %>' /></ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField HeaderText="按鈕文字">
                    <ItemTemplate><asp:TextBox ID="txtDispBtnText" runat="server" Text='<%# Eval("DispBtnText1") as string ?? Eval("DispBtnText") %>' /></ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField HeaderText="執行後網址">
                    <ItemTemplate>
                        <asp:TextBox ID="txtAfterExecSuccUrl" runat="server" Text='<%# Eval(sfwLevelButtonSet.afterExecSuccUrl) %>' />
                        <asp:TextBox ID="txtAfterExecSuccUrl1" runat="server" Text='<%# Eval(sfwLevelButtonSet.afterExecSuccUrl1) %>' />
                        <asp:TextBox ID="txtAfterExecSuccUrl2" runat="server" Text='<%# Eval(sfwLevelButtonSet.afterExecSuccUrl2) %>' />
                        <asp:TextBox ID="txtAfterExecSuccUrl3" runat="server" Text='<%# Eval(sfwLevelButtonSet.afterExecSuccUrl3) %>' />
                    </ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField HeaderText="排序">
                    <ItemTemplate><asp:TextBox ID="txtSortCode" runat="server" Columns="3" Text='<%# Eval(sfwLevelButtonSet.sortCode) is DBNull ? Eval("Sort") : Eval(sfwLevelButtonSet.sortCode) %>' /></ItemTemplate>
                </asp:TemplateField>
            </Columns>
        </asp:GridView>
        <asp:Button ID="btnSave" runat="server" Text="儲存" OnClick="btnSave_Click" />
        <tm:MessagePanel ID="MessagePanel1" runat="server" />
    </form>
</body>
</html>
