<%@ Control Language="C#" AutoEventWireup="true" Inherits="UI.SignFlow.Web.Decide.ascx.UCDecideList" %>
<asp:GridView ID="grid" runat="server" AutoGenerateColumns="false" EmptyDataText="查無資料">
    <Columns>
        <asp:BoundField DataField="請購編號" HeaderText="請購編號" />
        <asp:BoundField DataField="表單名稱" HeaderText="表單名稱" />
        <asp:BoundField DataField="承辦人" HeaderText="承辦人" />
        <asp:BoundField DataField="說明" HeaderText="說明" />
        <asp:BoundField DataField="流程開始時間" HeaderText="流程開始時間" />
        <asp:BoundField DataField="決行人員" HeaderText="決行人員" />
        <asp:BoundField DataField="決行日期" HeaderText="決行日期" />
    </Columns>
</asp:GridView>
<tm:PagerStyle1 ID="pager" runat="server" PageSize="10" PageIndexParameterName="page" />
