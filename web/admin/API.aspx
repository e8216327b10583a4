<%@ Page Title="API Access" Language="C#" MasterPageFile="~/admin/AdminMaster.Master" AutoEventWireup="true" Inherits="iSpyCentral.admin.API" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h1>API Access</h1>
    <p>Site URL: <%= SiteURL %></p>
    <asp:PlaceHolder ID="phKeys" runat="server">
        <table id="tblKeys">
            <tr><th>Name</th><th>Key</th><th>Status</th></tr>
            <%= HTML %>
        </table>
    </asp:PlaceHolder>
    <p><label>Application name <input type="text" id="txtAppName" maxlength="30" /></label>
        <input type="button" value="Generate Key" onclick="GenerateApiKey()" /> <span id="message"></span></p>
    <script type="text/javascript">
        function GenerateApiKey() {
            var x = new XMLHttpRequest();
            x.open("POST", "/Webservices/UserAdmin.asmx/GenerateApiKey", true);
            x.setRequestHeader("Content-Type", "application/json; charset=utf-8");
            x.onload = function () {
                var r = null;
                try { r = JSON.parse(x.responseText).d; } catch (e) { }
                if (r === "OK") location.reload();
                else document.getElementById("message").textContent = r || "Request failed";
            };
            x.send(JSON.stringify({ appName: document.getElementById("txtAppName").value }));
        }
    </script>
</asp:Content>
