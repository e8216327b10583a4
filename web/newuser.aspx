<%@ Page Title="New User" Language="C#" MasterPageFile="~/Main.Master" AutoEventWireup="true" Inherits="iSpyCentral.Newuser" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h1>Create an account</h1>
    <p class="message"><%= Message %></p>
    <p><label>Username<br /><asp:TextBox ID="txtUsername" runat="server" /></label></p>
    <p><label>Email address<br /><asp:TextBox ID="txtEmailAddress" runat="server" /></label></p>
    <p><label>Password<br /><asp:TextBox ID="txtPassword" runat="server" TextMode="Password" /></label></p>
    <p><label>Country<br />
        <select id="ddlCountry" runat="server">
            <option value="-1">Select your country</option>
            <option value="44">United Kingdom</option>
            <option value="1">United States</option>
            <option value="61">Australia</option>
            <option value="49">Germany</option>
            <option value="33">France</option>
        </select></label></p>
    <p><label>Mobile number (optional)<br /><asp:TextBox ID="txtMobile" runat="server" /></label></p>
    <p><asp:Button ID="Button1" runat="server" Text="Create account" OnClick="Button1_Click" /></p>
</asp:Content>
