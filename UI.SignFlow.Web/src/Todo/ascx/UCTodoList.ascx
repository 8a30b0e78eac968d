<%@ Control Language="C#" AutoEventWireup="true" Inherits="UI.SignFlow.Web.Todo.ascx.UCTodoList" %>
<asp:GridView ID="grid" runat="server" AutoGenerateColumns="false" OnRowCommand="grid_RowCommand" EmptyDataText="查無資料">
    <Columns>
        <asp:TemplateField HeaderText="簽核">
            <ItemTemplate>
                <asp:ImageButton ID="btnAction" runat="server" CommandName="Action" AlternateText="簽核" />
                <asp:HiddenField ID="FID" runat="server" Value='<%# Eval("FormID") %>' />
                <asp:HiddenField ID="PK" runat="server" Value='<%# Eval("FormPK") %>' />
                <asp:HiddenField ID="VID" runat="server" Value='<%# Eval("LevelID") %>' />
            </ItemTemplate>
        </asp:TemplateField>
        <asp:BoundField DataField="請購編號" HeaderText="請購編號" />
        <asp:BoundField DataField="表單名稱" HeaderText="表單名稱" />
        <asp:BoundField DataField="承辦人" HeaderText="承辦人" />
        <asp:BoundField DataField="說明" HeaderText="說明" />
        <asp:BoundField DataField="流程開始時間" HeaderText="流程開始時間" />
        <asp:BoundField DataField="送件人" HeaderText="送件人" />
    </Columns>
</asp:GridView>
<tm:PagerStyle1 ID="pager" runat="server" PageSize="10" PageIndexParameterName="page" />
