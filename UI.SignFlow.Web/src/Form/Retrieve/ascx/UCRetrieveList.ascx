<%@ Control Language="C#" AutoEventWireup="true" Inherits="UI.SignFlow.Web.Form.Retrieve.ascx.UCRetrieveList" %>
<tm:MessagePanel ID="MessagePanel1" runat="server" />
<asp:HiddenField ID="use" runat="server" />
<asp:HiddenField ID="expenseurl" runat="server" />
<asp:GridView ID="grid" runat="server" AutoGenerateColumns="false" OnRowCommand="grid_RowCommand" EmptyDataText="查無資料">
    <Columns>
        <asp:TemplateField>
            <ItemTemplate>
                <asp:HiddenField ID="CID" runat="server" Value='<%# Eval("CaseID") %>' />
                <asp:HiddenField ID="FID" runat="server" Value='<%# Eval("FormID") %>' />
                <asp:HiddenField ID="K" runat="server" Value='<%# Eval("FormPK") %>' />
                <asp:Button ID="btnBack" runat="server" CommandName="BackToPreviouLevel" Text="退上一關" Enabled='<%# Convert.ToBoolean(Eval("EnableBackToPrevious")) %>' />
            </ItemTemplate>
        </asp:TemplateField>
        <asp:BoundField DataField="表單名稱" HeaderText="表單名稱" />
        <asp:BoundField DataField="承辦人" HeaderText="承辦人" />
        <asp:TemplateField HeaderText="請購編號">
            <ItemTemplate><asp:Label ID="Num" runat="server" Text='<%# Eval("請購編號") %>' /></ItemTemplate>
        </asp:TemplateField>
        <asp:TemplateField HeaderText="說明">
            <ItemTemplate><asp:Label ID="Descript" runat="server" Text='<%# Eval("說明") %>' /></ItemTemplate>
        </asp:TemplateField>
        <asp:BoundField DataField="流程開始時間" HeaderText="流程開始時間" />
        <asp:BoundField DataField="決行人" HeaderText="決行人" />
        <asp:BoundField DataField="決行時間" HeaderText="決行時間" />
    </Columns>
</asp:GridView>
<tm:PagerStyle1 ID="pager" runat="server" PageSize="10" PageIndexParameterName="page" />
