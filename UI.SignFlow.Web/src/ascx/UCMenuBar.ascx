<%@ Control Language="C#" AutoEventWireup="true" Inherits="UI.SignFlow.Web.ascx.UCMenuBar" %>
<style>td.current { font-weight: bold; background: #ddd; }</style>
<table>
    <tr>
        <td id="td1" runat="server"><a href="../Todo/">待辦事項</a></td>
        <td id="td2" runat="server"><a href="../ReadyTodo/">待進件事項</a></td>
        <td id="td3" runat="server"><a href="../Done/">已辦事項</a></td>
        <td id="td4" runat="server"><a href="../Trace/">表單追蹤</a></td>
        <td id="td5" runat="server"><a href="../Decide/">已決行表單</a></td>
        <td id="td6" runat="server"><a href="../LogPrint/">簽核記錄</a></td>
        <td id="td7" runat="server"><a href="../QA/">問與答</a></td>
    </tr>
</table>
