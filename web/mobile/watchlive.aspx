<%@ Page Title="Live" Language="C#" MasterPageFile="~/mobile/MobileMaster.master" AutoEventWireup="true" Inherits="iSpyCentral.mobile.Watchlive" %>
<%@ Register TagPrefix="uc" TagName="NotConnected" Src="~/mobile/controls/NotConnected.ascx" %>
<asp:Content ID="Content1" ContentPlaceHolderID="head" runat="server"></asp:Content>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<div data-role="header"><a href="<%= backlink %>" data-ajax="false">Back</a> <h1>Live</h1></div>
<div data-role="content">
    <asp:PlaceHolder ID="pnlNewConnection" runat="server">
        <uc:NotConnected ID="NotConnected1" runat="server" />
    </asp:PlaceHolder>
    <asp:PlaceHolder ID="pnlConnected" runat="server">
        <script type="text/javascript">
            <%= Jsinit %>
            var ACCESSID = <%= AccessID %>, IVERSION = <%= iVersion %>;
            var PTZID = "<%= PTZID %>", CAMID = "<%= CAMID %>", CAMPORT = "<%= CAMPORT %>", FEEDADDRESS = "<%= FeedAddress %>";
            function playaudio(id) { new Audio(SERVERADDRESS + "audio.mp3?oid=" + id + "&auth=" + AUTH).play(); }
        </script>
        <%= img %>
        <%= FeedAddress == "" ? "" : "<img src=\"" + FeedAddress + "\" alt=\"Live feed\" style=\"max-width:100%\" />" %>
        <div data-role="navbar"><ul><%= NavBar %></ul></div>
    </asp:PlaceHolder>
</div>
</asp:Content>
