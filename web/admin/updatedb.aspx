<%@ Page Language="C#" AutoEventWireup="true" Inherits="iSpyCentral.admin.updatedb" %>
<!DOCTYPE html>
<html>
<head>
    <title>Update Database</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>Update Database</h1>
        <p><%= Results %></p>
    </form>
</body>
</html>
