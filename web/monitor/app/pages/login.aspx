<%@ Page Language="C#" AutoEventWireup="true" Inherits="iSpyCentral.monitor.app.pages.login" %>
<form id="login">
    <h2>Sign in</h2>
    <label>Username <input type="text" id="username" name="username" value="<%= System.Web.HttpUtility.HtmlAttributeEncode(Username) %>" /></label><br />
    <label>Password <input type="password" id="password" name="password" /></label><br />
    <button type="submit">Sign in</button>
</form>
