<%@ Page Title="Commands" Language="C#" MasterPageFile="~/mobile/MobileMaster.master" AutoEventWireup="true" Inherits="iSpyCentral.mobile.showcommands" %>
<%@ Register TagPrefix="uc" TagName="NotConnected" Src="~/mobile/controls/NotConnected.ascx" %>
<asp:Content ID="Content1" ContentPlaceHolderID="head" runat="server"></asp:Content>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<form id="form1" runat="server">
<div data-role="header"><a href="<%= backlink %>" data-ajax="false">Back</a> <h1>Commands</h1></div>
<div data-role="content">
    <asp:PlaceHolder ID="pnlNewConnection" runat="server">
        <uc:NotConnected ID="NotConnected1" runat="server" />
    </asp:PlaceHolder>
    <asp:PlaceHolder ID="pnlConnected" runat="server">
        <script type="text/javascript">
            <%= Jsinit %>
            var PORT = <%= Port %>, ACCESSID = <%= AccessID %>;
        </script>
        <p><%= ServerAddress %></p>
    </asp:PlaceHolder>
</div>
</form>
</asp:Content>
