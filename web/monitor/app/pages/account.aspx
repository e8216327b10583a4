<%@ Page Language="C#" AutoEventWireup="true" Inherits="iSpyCentral.monitor.app.pages.account" %>
<div id="account">
    <h2>Account</h2>
    <dl>
        <dt>Username</dt><dd id="username"><%= System.Web.HttpUtility.HtmlEncode(U.Username) %></dd>
        <dt>Email address</dt><dd id="email"><%= System.Web.HttpUtility.HtmlEncode(U.EmailAddress) %></dd>
        <dt>Mobile number</dt><dd id="mobileNumber"><%= System.Web.HttpUtility.HtmlEncode(U.MobileNumber) %></dd>
        <dt>Time zone</dt><dd id="timeZone"><%= U.TimeZone.ToString(System.Globalization.CultureInfo.InvariantCulture) %></dd>
    </dl>
</div>
