<%@ Page Title="Media Viewer" Language="C#" MasterPageFile="~/PopMaster.Master" AutoEventWireup="true" Inherits="iSpyCentral.MediaViewer" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h1>Media Viewer</h1>
    <asp:Panel ID="pnlNewConnection" runat="server">
        <p>No iSpy server is connected. Enter your login details into the Web Settings panel in iSpy to connect.</p>
    </asp:Panel>
    <asp:PlaceHolder ID="phScroller" runat="server">
        <video id="player" controls="controls" src="<%= Videourl %>"></video>
        <p><a href="<%= Videourl %>">Download clip</a></p>
    </asp:PlaceHolder>
    <script type="text/javascript">
        var SERVERURL = "<%= ServerUrl %>";
        var AUTH = "<%= Auth %>";
        var VIDEOURL = "<%= Videourl %>";
    </script>
</asp:Content>
