<%@ Page Title="Login" Language="C#" MasterPageFile="~/Main.Master" AutoEventWireup="true" Inherits="iSpyCentral.Login" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h1>Login</h1>
    <p class="message" style="color:<%= MessageColor %>"><%= Message %></p>
    <p><label>Username<br /><asp:TextBox ID="txtUsername" runat="server" /></label></p>
    <p><label>Password<br /><asp:TextBox ID="txtPassword" runat="server" TextMode="Password" /></label></p>
    <p><label><input type="checkbox" id="chkRemember" runat="server" /> Remember me</label></p>
    <p><asp:Button ID="Button1" runat="server" Text="Login" OnClick="Button1_Click" /></p>

    <h2>Forgotten password</h2>
    <p class="message" style="color:<%= MessageColor %>"><%= Message2 %></p>
    <p><label>Email address<br /><asp:TextBox ID="txtEmailAddress" runat="server" /></label></p>
    <p><asp:Button ID="btnSendPassword" runat="server" Text="Send reset link" OnClick="btnSendPassword_Click" /></p>
    <p>No account? <a href="newuser.aspx">Create one</a>.</p>
</asp:Content>
