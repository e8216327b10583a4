<%@ Page Title="Users" Language="C#" MasterPageFile="~/admin/AdminMaster.Master" AutoEventWireup="true" Inherits="iSpyCentral.admin.users" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h1>Users</h1>
    <p>Manage the user accounts of this iSpy Central site.</p>
    <table id="tblUsers">
        <tr><th>Username</th><th>Email Address</th><th>Administrator</th><th>Active</th><th></th></tr>
        <%= UserList %>
    </table>
</asp:Content>
