<%@ Page Title="Connections" Language="C#" MasterPageFile="~/admin/AdminMaster.Master" AutoEventWireup="true" Inherits="iSpyCentral.admin.Connections" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h1>Connections</h1>
    <p><%= summary %></p>
    <table id="tblConnections">
        <tr><th>IP Address</th><th>Port</th><th>Last Connected</th><th>Computer</th><th>User</th></tr>
        <%= connList %>
    </table>
</asp:Content>
