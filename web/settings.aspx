<%@ Page Title="Settings" Language="C#" MasterPageFile="~/Main.Master" AutoEventWireup="true" Inherits="iSpyCentral.Settings" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h1>Settings</h1>
    <%= AccountSummary %>
    <%= Warning %>
    <p>SMS credits: <%= SmsCredits %></p>
    <h2>Connected servers</h2>
    <div id="connectedServers"><%= ConnectedServers %></div>
    <p><a href="<%= Watchpage %>">Watch</a></p>
    <h2>URL overrides</h2>
    <div id="urlOverrides"><%= URLOverrides %></div>
    <script type="text/javascript">
        var connectedPorts = [<%= ConnectedPorts %>];
    </script>
</asp:Content>
