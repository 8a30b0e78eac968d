<%@ Control Language="C#" AutoEventWireup="true" Inherits="UI.SignFlow.Web.iSignForm.ascx.UCSignRec" %>
<asp:Panel ID="progress" runat="server">
    <asp:GridView ID="grid" runat="server" AutoGenerateColumns="false">
        <Columns>
            <asp:BoundField DataField="關卡編號" HeaderText="關卡編號" />
            <asp:BoundField DataField="簽核人員" HeaderText="簽核人員" HtmlEncode="false" />
            <asp:BoundField DataField="實際簽核者" HeaderText="實際簽核者" />
            <asp:BoundField DataField="審核結果" HeaderText="審核結果" />
            <asp:BoundField DataField="簽核意見" HeaderText="簽核意見" />
            <asp:BoundField DataField="簽核日期時間" HeaderText="簽核日期時間" />
        </Columns>
    </asp:GridView>
</asp:Panel>
