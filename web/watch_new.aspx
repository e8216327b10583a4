<%@ Page Title="Watch" Language="C#" MasterPageFile="~/Main.Master" AutoEventWireup="true" Inherits="iSpyCentral.WatchNew" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <asp:Panel ID="pnlMobileDevice" runat="server" Visible="false">
        <p>You are on a mobile device: <a href="mobile/">use the mobile site</a>.</p>
    </asp:Panel>
    <asp:Panel ID="pnlNewConnection" runat="server" Visible="false">
        <p>No iSpy server is connected. Enter your login details into the Web Settings panel in iSpy to connect.</p>
    </asp:Panel>
    <asp:Panel ID="pnlMain" runat="server">
        <h1>Watch</h1>
        <p>Server: <%= ServerAddress %></p>
        <p><a href="<%= Poplink %>" target="_blank">Open in a new window</a></p>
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
