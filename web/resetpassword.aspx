<%@ Page Language="C#" AutoEventWireup="true" Inherits="iSpyCentral.Resetpassword" %>
<!DOCTYPE html>
<html>
<head>
    <title>Reset Password</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>Reset Password</h1>
        <p class="message"><%= Message %></p>
        <p><a href="login.aspx">Back to login</a></p>
    </form>
</body>
</html>
