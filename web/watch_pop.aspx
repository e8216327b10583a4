<%@ Page Title="Watch" Language="C#" MasterPageFile="~/PopMaster.Master" AutoEventWireup="true" Inherits="iSpyCentral.WatchPop" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <asp:Panel ID="pnlNewConnection" runat="server" Visible="false">
        <p>No iSpy server is connected. Enter your login details into the Web Settings panel in iSpy to connect.</p>
    </asp:Panel>
    <asp:Panel ID="pnlMain" runat="server">
        <h1>Watch</h1>
        <p>Server: <%= ServerAddress %></p>
        <p><a href="<%= Poplink %>">Back to the main site</a></p>
        <div id="serverList"><%= ServerList %></div>
        <div id="fileManager"><%= FileManagerTree %></div>
    </asp:Panel>
    <script type="text/javascript">
        <%= Jsinit %>
        var VERSION = "<%= Version %>";
        var PORTS = [<%= JsPorts %>];
        var WATCHINIT = [<%= JsWatchInit %>];
        var GROUPS = [<%= Groups %>];
        var OBJECTS = <%= Objects %>;
        var INITTAB = <%= Inittab %>;
        var POPLINK = "<%= Poplink %>";
        var SERVERADDRESS = "<%= ServerAddress %>";
    </script>
</asp:Content>
