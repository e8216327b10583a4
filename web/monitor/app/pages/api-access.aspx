<%@ Page Language="C#" AutoEventWireup="true" Inherits="iSpyCentral.monitor.app.pages.api_access" %>
<div id="api-access">
    <h2>API access</h2>
<% if (U != null) { %>
    <p>Signed in as <%= System.Web.HttpUtility.HtmlEncode(U.Username) %></p>
<% } %>
<% if (!string.IsNullOrEmpty(Err)) { %>
    <p class="error"><%= System.Web.HttpUtility.HtmlEncode(Err) %></p>
<% } else { %>
    <p>Application: <strong><%= System.Web.HttpUtility.HtmlEncode(AppName) %></strong></p>
<% if (!string.IsNullOrEmpty(Token)) { %>
    <p>Authorised. Token: <code><%= System.Web.HttpUtility.HtmlEncode(Token) %></code></p>
    <button type="button" onclick="apiCall('DeleteApiPermission', <%= PermissionID %>)">Revoke</button>
<% } else { %>
    <button type="button" onclick="apiCall('AddApiPermission', <%= Apiid %>)">Authorise</button>
<% } %>
    <span id="apiMessage"></span>
<% } %>
    <script type="text/javascript">
        function apiCall(method, id) {
            var x = new XMLHttpRequest();
            x.open("POST", "/Webservices/UserAdmin.asmx/" + method, true);
            x.setRequestHeader("Content-Type", "application/json; charset=utf-8");
            x.onload = function () {
                var r = null;
                try { r = JSON.parse(x.responseText).d; } catch (e) { }
                if (r === "OK") location.reload();
                else document.getElementById("apiMessage").textContent = r || "Request failed";
            };
            x.send(JSON.stringify({ id: id }));
        }
    </script>
</div>
