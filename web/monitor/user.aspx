<%@ Page Language="C#" AutoEventWireup="true" Inherits="iSpyCentral.monitor._user" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <meta name="viewport" content="width=device-width, initial-scale=1" />
    <title>iSpy Central Account</title>
</head>
<body>
    <h1>iSpy Central Account</h1>
    <p><a href="/monitor/">Monitor</a> | <a href="/monitor/app/pages/account.aspx">Account details</a> | <a href="/monitor/app/pages/api-access.aspx">API access</a></p>
    <script type="text/javascript">
        var json = <%= string.IsNullOrEmpty(json) ? "null" : json %>;
    </script>
</body>
</html>
