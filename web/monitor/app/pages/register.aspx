<%@ Page Language="C#" AutoEventWireup="true" Inherits="iSpyCentral.monitor.app.pages.register" %>
<form id="register" onsubmit="return registerUser();">
    <h2>Create an account</h2>
    <label>Username <input type="text" id="username" name="username" /></label><br />
    <label>Password <input type="password" id="password" name="password" /></label><br />
    <label>Confirm password <input type="password" id="passwordConfirm" name="passwordConfirm" /></label><br />
    <label>Email <input type="email" id="email" name="email" /></label><br />
    <label>Country code <select id="countryCode" name="countryCode">
        <option value="-1">Select...</option>
        <option value="1">+1 (US/Canada)</option>
        <option value="44">+44 (UK)</option>
        <option value="49">+49 (Germany)</option>
        <option value="33">+33 (France)</option>
        <option value="61">+61 (Australia)</option>
        <option value="91">+91 (India)</option>
    </select></label><br />
    <label>Mobile number (optional) <input type="text" id="phoneNumber" name="phoneNumber" /></label><br />
    <input type="hidden" id="test" name="test" value="<%= System.Web.HttpUtility.HtmlAttributeEncode(SpamTest) %>" />
    <button type="submit">Register</button>
    <span id="registerMessage"></span>
</form>
<script type="text/javascript">
    function registerUser() {
        var v = function (id) { return document.getElementById(id).value; };
        var x = new XMLHttpRequest();
        x.open("POST", "/Webservices/UserAdmin.asmx/Register", true);
        x.setRequestHeader("Content-Type", "application/json; charset=utf-8");
        x.onload = function () {
            var r = null;
            try { r = JSON.parse(x.responseText).d; } catch (e) { }
            if (r === "OK") location.href = "/monitor/";
            else document.getElementById("registerMessage").textContent = r || "Registration failed";
        };
        x.send(JSON.stringify({ username: v("username"), password: v("password"), passwordConfirm: v("passwordConfirm"), email: v("email"), phoneNumber: v("phoneNumber"), countryCode: v("countryCode"), test: v("test") }));
        return false;
    }
</script>
