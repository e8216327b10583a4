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
        <div id="objects"></div>
        <script type="text/javascript">
            <%= Jsinit %>
            var PORTS = [<%= JsPorts %>], WATCH = [<%= JsWatchInit %>], RESTRICTIP = "<%= RestrictIPAddress %>", ACCESSID = <%= AccessID %>;
            var OBJECTS = <%= Objects %>;
            (function () {
                var h = "";
                for (var i = 0; i < OBJECTS.length; i++) {
                    var s = OBJECTS[i];
                    h += "<h3>" + s.section + "</h3>";
                    for (var j = 0; j < s.rowItems.length; j++) {
                        var o = s.rowItems[j];
                        if (o.type == 2)
                            h += "<a href=\"watchlive.aspx?port=" + o.port + "&id=" + o.id + "&otid=2&back=watchall" + (ACCESSID > 0 ? "&AccessID=" + ACCESSID : "") + "\" data-ajax=\"false\"><img src=\"" + o.thumbURL + "\" alt=\"" + o.name + "\" /></a> ";
                        else
                            h += "<p>" + o.name + (o.online ? " (online)" : " (offline)") + "</p>";
                    }
                }
                document.getElementById("objects").innerHTML = h;
            })();
        </script>
    </asp:PlaceHolder>
</div>
</asp:Content>
