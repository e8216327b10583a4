<%@ Page Language="C#" AutoEventWireup="true" Inherits="iSpyCentral.monitor._default" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <meta name="viewport" content="width=device-width, initial-scale=1" />
    <title>iSpy Central Monitor</title>
</head>
<body>
    <h1>iSpy Central Monitor</h1>
    <p><a href="/monitor/user.aspx">Account</a> | <a href="?task=lock">Lock</a></p>
    <p>The monitor app loads its configuration from <a href="app/js/Config.aspx">app/js/Config.aspx</a>.</p>
</body>
</html>
