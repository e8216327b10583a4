<%@ Page Title="Login" Language="C#" MasterPageFile="~/mobile/MobileMaster.master" AutoEventWireup="true" Inherits="iSpyCentral.mobile.Default" %>
<asp:Content ID="Content1" ContentPlaceHolderID="head" runat="server"></asp:Content>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<div data-role="header"><h1>iSpy Central</h1> <%= LoginLink %></div>
<div data-role="content">
    <%= ErrorMessage %>
    <form id="form1" runat="server">
        <h3>Login</h3>
        <label>Username <input type="text" id="txtUsername" runat="server" /></label>
        <label>Password <input type="password" id="txtPassword" runat="server" /></label>
        <label><input type="checkbox" name="slider2" /> Remember me</label>
        <asp:Button ID="Button1" runat="server" Text="Login" OnClick="Button1_Click" />
        <h3>Forgotten password</h3>
        <label>Email address <asp:TextBox ID="txtEmailAddress" runat="server" /></label>
        <asp:Button ID="btnSendPassword" runat="server" Text="Send reset link" OnClick="btnSendPassword_Click" />
    </form>
</div>
</asp:Content>
