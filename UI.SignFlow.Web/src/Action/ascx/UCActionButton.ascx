<%@ Control Language="C#" AutoEventWireup="true" Inherits="UI.SignFlow.Web.Action.ascx.UCActionButton" %>
<asp:Panel ID="container" runat="server" />
