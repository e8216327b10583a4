<%@ Page Title="Update Details" Language="C#" MasterPageFile="~/Main.Master" AutoEventWireup="true" Inherits="iSpyCentral.Updateaccount" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h1>Update Details</h1>
    <p class="message" style="color:<%= MessageColor %>"><%= Message %></p>
    <p><label>Username<br /><asp:TextBox ID="txtUsername" runat="server" /></label></p>
    <p><label>Email address<br /><asp:TextBox ID="txtEmailAddress" runat="server" /></label></p>
    <p><label>Password<br /><input type="password" id="txtPassword" name="txtPassword" value="<%= Server.HtmlEncode(Password) %>" /></label></p>
    <p><label>Confirm password<br /><input type="password" id="txtPassword2" name="txtPassword2" value="<%= Server.HtmlEncode(Password) %>" /></label></p>
    <p><label>Mobile number (with country code)<br /><asp:TextBox ID="txtMobile" runat="server" /></label></p>
    <p><label>Time zone (hours from UTC)<br /><asp:TextBox ID="txtTimeZone" runat="server" /></label></p>
    <p><label><input type="checkbox" id="chkPasswordReset" name="chkPasswordReset" <%= PasswordResetChecked %> /> Allow password reset by email</label></p>
    <p><asp:Button ID="Button1" runat="server" Text="Update" OnClick="Button1_Click" /></p>
</asp:Content>
