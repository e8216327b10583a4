<%@ Page Title="Permissions" Language="C#" MasterPageFile="~/admin/AdminMaster.Master" AutoEventWireup="true" Inherits="iSpyCentral.admin.AccessControl" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h1>Permissions</h1>
    <h2>People with access to your servers</h2>
    <%= AccessList %>
    <p><label>Email address <input type="text" id="txtEmailNew" maxlength="100" /></label>
        <label><input type="checkbox" id="chkAccessNew" /> Read only</label>
        <label>Access mask <input type="text" id="txtAccessMaskNew" maxlength="100" /></label>
        <input type="button" value="Save" onclick="SavePermissions()" /> <span id="message"></span></p>
    <h2>Servers you have access to</h2>
    <%= AccessList2 %>
    <script type="text/javascript">
        var ids = [<%= ids %>];
        function Row(id) {
            return document.getElementById("chkAccess" + id).parentNode.parentNode;
        }
        function Line(id, email, readOnly, mask) {
            return id + "|" + email + "|" + readOnly + "|false|" + mask;
        }
        function SavePermissions() {
            var lines = [];
            for (var i = 0; i < ids.length; i++)
                lines.push(Line(ids[i], Row(ids[i]).cells[0].textContent, document.getElementById("chkAccess" + ids[i]).checked, document.getElementById("txtAccessMask" + ids[i]).value));
            lines.push(Line(-1, document.getElementById("txtEmailNew").value, document.getElementById("chkAccessNew").checked, document.getElementById("txtAccessMaskNew").value));
            var x = new XMLHttpRequest();
            x.open("POST", "/Webservices/UserAdmin.asmx/SavePermissions", true);
            x.setRequestHeader("Content-Type", "application/json; charset=utf-8");
            x.onload = function () {
                var r = null;
                try { r = JSON.parse(x.responseText).d; } catch (e) { }
                if (r === "OK") location.reload();
                else document.getElementById("message").textContent = r || "Request failed";
            };
            x.send(JSON.stringify({ permissions: lines.join("\n") }));
        }
        function SendLink(id) {
            var row = Row(id);
            location.href = "mailto:" + row.cells[0].textContent + "?subject=" + encodeURIComponent("Invitation to share cameras") + "&body=" + encodeURIComponent(row.nextSibling.cells[0].textContent.replace("Accept URL: ", ""));
        }
        function DenyAccess(id) {
            if (confirm("Remove this access permission?"))
                location.href = "access.aspx?task=removeaccess&AccessID=" + id;
        }
    </script>
</asp:Content>
