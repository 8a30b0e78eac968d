<%@ Page Language="C#" AutoEventWireup="true" Inherits="UI.SignFlow.Web.Setting.LevelMember._Default" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>關卡人員設定</title>
    <script type="text/javascript">
        var current = null;
        function boxes() { return document.getElementsByName('member'); }
        function pick(f, v, kind, title) {
            var x = new XMLHttpRequest();
            x.open('GET', 'ashx/GetSettedMember.ashx?kind=' + kind + '&f=' + encodeURIComponent(f) + '&v=' + encodeURIComponent(v) + '&t=' + new Date().getTime());
            x.onload = function () {
                var list = x.responseText ? JSON.parse(x.responseText) : [], b = boxes(), i, j;
                for (i = 0; i < b.length; i++) {
                    b[i].checked = false;
                    for (j = 0; j < list.length; j++) if (String(list[j].member) == b[i].value) b[i].checked = true;
                }
                current = { f: f, v: v, kind: kind };
                document.getElementById('editing').innerHTML = title;
            };
            x.send();
        }
        function save() {
            if (!current) { alert('請先選擇關卡及設定項目。'); return; }
            var codes = [], b = boxes(), i;
            for (i = 0; i < b.length; i++) if (b[i].checked) codes.push(b[i].value);
            var x = new XMLHttpRequest();
            x.open('POST', 'ashx/Manager.ashx');
            x.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
            x.onload = function () {
                var r = JSON.parse(x.responseText);
                alert(r.success ? '儲存設定成功。' : r.error);
            };
            x.send('kind=' + current.kind + '&f=' + encodeURIComponent(current.f) + '&v=' + encodeURIComponent(current.v) + '&members=' + encodeURIComponent(codes.join(',')));
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <h3>關卡人員設定</h3>
        <asp:RadioButtonList ID="rdosForm" runat="server" RepeatDirection="Horizontal" AutoPostBack="true" OnSelectedIndexChanged="rdosForm_SelectedIndexChanged" />
        <asp:GridView ID="grid" runat="server" AutoGenerateColumns="false" OnRowCommand="grid_RowCommand">
            <Columns>
                <asp:BoundField DataField="LevelID" HeaderText="關卡" />
                <asp:BoundField DataField="LevelName" HeaderText="關卡名稱" />
                <asp:TemplateField HeaderText="設定人員">
                    <ItemTemplate>
                        <input type="button" value="審核人員" <%# Convert.ToBoolean(Eval("EnableApprove")) ? "" : "disabled" %> onclick="pick('<%# Eval("FormID") %>','<%# Eval("LevelID") %>',1,'<%# Eval("LevelName") %>－審核人員')" />
                        <input type="button" value="決行人員" <%# Convert.ToBoolean(Eval("EnableDecide")) ? "" : "disabled" %> onclick="pick('<%# Eval("FormID") %>','<%# Eval("LevelID") %>',2,'<%# Eval("LevelName") %>－決行人員')" />
                        <input type="button" value="代為決行人員" <%# Convert.ToBoolean(Eval("EnableReplaceDecide")) ? "" : "disabled" %> onclick="pick('<%# Eval("FormID") %>','<%# Eval("LevelID") %>',3,'<%# Eval("LevelName") %>－代為決行人員')" />
                    </ItemTemplate>
                </asp:TemplateField>
            </Columns>
        </asp:GridView>
        <p>目前設定：<span id="editing">（請選擇關卡）</span> <input type="button" value="儲存" onclick="save()" /></p>
        <asp:Repeater ID="memberlist" runat="server">
            <ItemTemplate>
                <label><input type="checkbox" name="member" value="<%# Eval("payCode") %>" /><%# Eval("payName") %></label><br />
            </ItemTemplate>
        </asp:Repeater>
    </form>
</body>
</html>
