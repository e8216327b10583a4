<%@ Page Title="Watch all" Language="C#" MasterPageFile="~/mobile/MobileMaster.master" AutoEventWireup="true" Inherits="iSpyCentral.mobile.Watchall" %>
<%@ Register TagPrefix="uc" TagName="NotConnected" Src="~/mobile/controls/NotConnected.ascx" %>
<asp:Content ID="Content1" ContentPlaceHolderID="head" runat="server"></asp:Content>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<div data-role="header"><a href="<%= backlink %>" data-ajax="false">Back</a> <h1>Watch all</h1></div>
<div data-role="content">
    <asp:PlaceHolder ID="pnlNewConnection" runat="server">
        <uc:NotConnected ID="NotConnected1" runat="server" />
    </asp:PlaceHolder>
    <asp:PlaceHolder ID="pnlConnected" runat="server">
        <p><%= ServerAddress %></p>
        <p><%= Warnings %></p>
        <%= List %>
        <script type="text/javascript">
            <%= Jsinit %>
            var PORTS = [<%= JsPorts %>], WATCH = [<%= JsWatchInit %>], RESTRICTIP = "<%= RestrictIPAddress %>", ACCESSID = <%= AccessID %>, IVERSION = <%= iVersion %>;
            var OBJECTS = <%= Objects %>;
        </script>
    </asp:PlaceHolder>
</div>
</asp:Content>
