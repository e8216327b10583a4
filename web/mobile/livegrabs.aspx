<%@ Page Title="Live grabs" Language="C#" MasterPageFile="~/mobile/MobileMaster.master" AutoEventWireup="true" Inherits="iSpyCentral.mobile.Livegrabs" %>
<%@ Register TagPrefix="uc" TagName="NotConnected" Src="~/mobile/controls/NotConnected.ascx" %>
<asp:Content ID="Content1" ContentPlaceHolderID="head" runat="server"></asp:Content>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<div data-role="header"><a href="<%= backlink %>" data-ajax="false">Back</a> <h1>Live grabs</h1></div>
<div data-role="content">
    <asp:PlaceHolder ID="pnlNewConnection" runat="server">
        <uc:NotConnected ID="NotConnected1" runat="server" />
    </asp:PlaceHolder>
    <asp:PlaceHolder ID="pnlConnected" runat="server">
        <script type="text/javascript">var ACCESSID = <%= AccessID %>, IVERSION = <%= iVersion %>;</script>
        <p><%= ServerAddress %></p>
        <%= list %>
    </asp:PlaceHolder>
</div>
</asp:Content>
