<%@ Page Title="API Access" Language="C#" MasterPageFile="~/admin/AdminMaster.Master" AutoEventWireup="true" Inherits="iSpyCentral.admin.API" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h1>API Access</h1>
    <p>Site URL: <%= SiteURL %></p>
    <asp:PlaceHolder ID="phKeys" runat="server">
        <table id="tblKeys">
            <tr><th>Name</th><th>Key</th><th>Status</th></tr>
            <%= HTML %>
        </table>
    </asp:PlaceHolder>
</asp:Content>
