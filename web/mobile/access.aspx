<%@ Page Title="Shared with you" Language="C#" MasterPageFile="~/mobile/MobileMaster.master" AutoEventWireup="true" Inherits="iSpyCentral.mobile.Overview" %>
<%@ Register TagPrefix="uc" TagName="NotConnected" Src="~/mobile/controls/NotConnected.ascx" %>
<asp:Content ID="Content1" ContentPlaceHolderID="head" runat="server"></asp:Content>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<div data-role="header"><a href="overview.aspx" data-ajax="false">Back</a> <h1>Shared with you</h1></div>
<div data-role="content">
    <asp:PlaceHolder ID="pnlNewConnection" runat="server">
        <uc:NotConnected ID="NotConnected1" runat="server" />
    </asp:PlaceHolder>
    <asp:PlaceHolder ID="pnlConnected" runat="server">
        <p><%= ServerAddress %></p>
        <ul data-role="listview"><%= List %></ul>
    </asp:PlaceHolder>
    <ul id="ulSubMenu" runat="server" data-role="listview">
        <li><a href="livegrabs.aspx?AccessID=<%= AccessID %>" data-ajax="false">Live grabs</a></li>
        <li><a href="watchall.aspx?AccessID=<%= AccessID %>" data-ajax="false">Watch all</a></li>
        <li id="liremote" runat="server"><a href="remotecommands.aspx?AccessID=<%= AccessID %>" data-ajax="false">Remote commands</a></li>
    </ul>
    <asp:PlaceHolder ID="pnlAccess" runat="server">
        <h3>Shared with you</h3>
        <ul data-role="listview"><%= AccessList %></ul>
    </asp:PlaceHolder>
</div>
</asp:Content>
