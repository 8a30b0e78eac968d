<%@ Page Language="C#" AutoEventWireup="true" Inherits="UI.BasicData.Web.Extend.DepManager._Default" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>部門主管設定</title>
    <script type="text/javascript">
        function post(data) {
            var x = new XMLHttpRequest();
            x.open('POST', location.pathname + location.search);
            x.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
            x.onload = function () {
                var r = JSON.parse(x.responseText);
                alert(r.result == '1' ? '設定完成。' : r.error);
                location.reload();
            };
            x.send(data);
        }
        function setManager(dep) {
            var emp = document.querySelector('input[name="rdos"]:checked');
            if (!emp) { alert('請先選擇人員。'); return; }
            post('mode=update&dep=' + encodeURIComponent(dep) + '&emp=' + encodeURIComponent(emp.value));
        }
        function removeManager(dep) {
            post('mode=remove&dep=' + encodeURIComponent(dep));
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <h3>部門主管設定</h3>
        <tm:MessagePanel ID="MessagePanel1" runat="server" />
        <table>
            <tr>
                <td valign="top">
                    <table border="1">
                        <tr><th>部門</th><th>主管</th><th></th></tr>
                        <asp:Repeater ID="rpt" runat="server">
                            <ItemTemplate>
                                <tr>
                                    <td><%# Eval("dptName") %></td>
                                    <td><%# Eval("payName") %></td>
                                    <td>
                                        <input type="button" value="設為主管" onclick="setManager('<%# Eval("dptCode") %>')" />
                                        <input type="button" value="清除" onclick="removeManager('<%# Eval("dptCode") %>')" />
                                    </td>
                                </tr>
                            </ItemTemplate>
                        </asp:Repeater>
                    </table>
                </td>
                <td valign="top">
                    <asp:RadioButtonList ID="rdos" runat="server" />
                </td>
            </tr>
        </table>
    </form>
</body>
</html>
