<%@ Page Title="Detail" Language="C#" MasterPageFile="~/mobile/MobileMaster.master" AutoEventWireup="true" Inherits="iSpyCentral.mobile.Detail" %>
<%@ Register TagPrefix="uc" TagName="NotConnected" Src="~/mobile/controls/NotConnected.ascx" %>
<asp:Content ID="Content1" ContentPlaceHolderID="head" runat="server"></asp:Content>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<div data-role="header"><a href="<%= backlink %>" data-ajax="false">Back</a> <h1><%= ObjectName %></h1></div>
<div data-role="content">
    <asp:PlaceHolder ID="pnlNewConnection" runat="server">
        <uc:NotConnected ID="NotConnected1" runat="server" />
    </asp:PlaceHolder>
    <asp:PlaceHolder ID="pnlConnected" runat="server">
        <script type="text/javascript">
            <%= Jsinit %>
            var ACCESSID = <%= AccessID %>, IVERSION = <%= iVersion %>;
            function cmd(c) { new Image().src = SERVERADDRESS + c + "?ot=" + OTID + "&oid=" + OID + "&auth=" + AUTH + "&r=" + Math.random(); }
            function Switch(on) { cmd(on ? "bringonline" : "takeoffline"); setTimeout(function () { location.reload(); }, 1500); }
            function RecordSwitch() { cmd("record"); }
            function playaudio(id) { new Audio(SERVERADDRESS + "audio.mp3?oid=" + id + "&auth=" + AUTH).play(); }
        </script>
        <div id="navBar" runat="server" data-role="navbar"><ul><%= options %></ul></div>
        <%= html %>
        <asp:Literal ID="ltlDownload" runat="server" />
        <asp:Literal ID="ltlYouTube" runat="server" />
        <asp:PlaceHolder ID="phDelete" runat="server"></asp:PlaceHolder>
    </asp:PlaceHolder>
</div>
</asp:Content>
