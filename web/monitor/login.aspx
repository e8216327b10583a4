<%@ Page Language="C#" AutoEventWireup="true" Inherits="iSpyCentral.monitor._login" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <meta name="viewport" content="width=device-width, initial-scale=1" />
    <title>Sign in - iSpy Central</title>
</head>
<body>
    <h1>Sign in</h1>
    <form id="login" onsubmit="return signIn();">
        <label>Username <input type="text" id="username" name="username" /></label><br />
        <label>Password <input type="password" id="password" name="password" /></label><br />
        <button type="submit">Sign in</button>
        <span id="message"></span>
    </form>
    <p><a href="/monitor/app/pages/register.aspx">Create an account</a></p>
    <script type="text/javascript">
        function signIn() {
            var x = new XMLHttpRequest();
            x.open("POST", "/Webservices/UserAdmin.asmx/Login2", true);
            x.setRequestHeader("Content-Type", "application/json; charset=utf-8");
            x.onload = function () {
                var r = null;
                try { r = JSON.parse(x.responseText).d; } catch (e) { }
                if (r === "OK") location.reload();
                else document.getElementById("message").textContent = r || "Sign in failed";
            };
            x.send(JSON.stringify({ username: document.getElementById("username").value, password: document.getElementById("password").value }));
            return false;
        }
    </script>
</body>
</html>
