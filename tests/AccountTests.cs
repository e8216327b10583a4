using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The Site fixture is shared by every test in this class, so each test uses its own usernames.
    /// </summary>
    public class AccountTests : IClassFixture<Site>
    {
        private readonly Site _site;

        public AccountTests(Site site)
        {
            _site = site;
            // Seeds an account named admin when Users is empty. Later checks expect new accounts
            // to have IsAdmin 0.
            if (_site.Sql("SELECT COUNT(*) FROM Users") == "0")
                _site.NewUser("admin");
        }

        private Reply NewUser(Browser b, string path, string username, string email, string password, string mobile, string country)
        {
            // Clicks Button1 with the fields given as alternating name and value.
            return b.Submit(path, "Button1", "txtUsername", username, "txtEmailAddress", email, "txtPassword", password, "txtMobile", mobile, "ddlCountry", country);
        }

        [Fact]
        public void NewUserShowsEachMessageRefusesTakenDetailsAndSignsIn()
        {
            _site.NewUser("taken", "secret1", "07700900001");
            var b = _site.NewBrowser();
            // With a mobile number, the country check comes before every other check.
            Assert.Contains("Please select your country.", NewUser(b, "/newuser.aspx", "nu1", "nu1@example.com", "secret1", "07700900002", "-1").Body);
            // The number becomes "44770x" and fails the digits check.
            Assert.Contains("Invalid Mobile Number", NewUser(b, "/newuser.aspx", "nu1", "nu1@example.com", "secret1", "0770x", "44").Body);
            // An empty mobile number skips the country check, so -1 is accepted here.
            Assert.Contains("Invalid Email Address", NewUser(b, "/newuser.aspx", "nu1", "nu1.example.com", "secret1", "", "-1").Body);
            Assert.Contains("Username too short", NewUser(b, "/newuser.aspx", "nu", "nu1@example.com", "secret1", "", "-1").Body);
            Assert.Contains("Password too short", NewUser(b, "/newuser.aspx", "nu1", "nu1@example.com", "se", "", "-1").Body);
            // Username and email clashes ignore letter case.
            Assert.Contains("Username already exists", NewUser(b, "/newuser.aspx", "TAKEN", "nu1@example.com", "secret1", "", "-1").Body);
            Assert.Contains("Email address already exists", NewUser(b, "/newuser.aspx", "nu1", "Taken@Example.com", "secret1", "", "-1").Body);
            // This normalises to 447700900001, which clashes with the number of taken.
            Assert.Contains("Mobile number already exists", NewUser(b, "/newuser.aspx", "nu1", "nu1@example.com", "secret1", "07700 900-001", "44").Body);

            // A local RT path is followed after the account is created.
            Assert.Equal("/settings.aspx", NewUser(b, "/newuser.aspx?RT=%2fsettings.aspx", "nu1", "nu1@example.com", "secret1", "(0)7700 900002", "44").Location);
            // Brackets and the leading zero are dropped, and the country code is prefixed.
            Assert.Equal("nu1|447700900002|0", _site.Sql("SELECT Username, MobileNumber, IsAdmin FROM Users WHERE Username = 'nu1'"));
            Assert.Equal("/watch_new.aspx", NewUser(_site.NewBrowser(), "/newuser.aspx", "nu2", "nu2@example.com", "secret1", "", "-1").Location);
            // An external RT falls back to watch_new.aspx.
            Assert.Equal("/watch_new.aspx", NewUser(_site.NewBrowser(), "/newuser.aspx?RT=http%3a%2f%2fexample.com%2f", "nu3", "nu3@example.com", "secret1", "", "-1").Location);
        }

        [Fact]
        public void SignInRemembersTheVisitorUntilSignOut()
        {
            _site.NewUser("remy");
            var b = _site.NewBrowser();
            Assert.Contains("Login Failed.", b.Submit("/login.aspx", "Button1", "txtUsername", "remy", "txtPassword", "wrong").Body);
            Assert.Equal("/settings.aspx", b.Submit("/login.aspx?RT=%2fsettings.aspx", "Button1", "txtUsername", "remy", "txtPassword", "secret1", "chkRemember", "on").Location);
            var pwd = b.Cookies.GetCookies(new Uri("https://127.0.0.1/"))["pwd"];
            // The remember cookie must not hold the plain password and must be Secure and
            // HttpOnly.
            Assert.NotEqual("secret1", pwd.Value);
            Assert.True(pwd.Secure && pwd.HttpOnly);
            string home = b.Get("/").Body;
            Assert.Contains("Sign Out", home);
            Assert.DoesNotContain("admin/config.aspx", home);

            var returning = _site.NewBrowser();
            // The un and pwd cookies alone sign a returning visitor in. The aid query value is
            // kept as a cookie.
            returning.Cookies.Add(new Uri(_site.Url), new Cookie("un", "remy"));
            returning.Cookies.Add(new Uri(_site.Url), new Cookie("pwd", pwd.Value));
            Assert.Contains("Welcome back <b>remy</b>", returning.Get("/settings.aspx?aid=7").Body);
            Assert.Equal("7", returning.Cookies.GetCookies(new Uri(_site.Url))["aid"].Value);
            Assert.Equal("/", returning.Get("/default.aspx?logout=1").Location);
            // Signing out removes the pwd cookie, so the next settings visit goes to login.
            Assert.Null(returning.Cookies.GetCookies(new Uri(_site.Url))["pwd"]);
            Assert.StartsWith("/login.aspx?RT=", returning.Get("/settings.aspx").Location);
            Assert.Contains("New User", returning.Get("/").Body);

            var fromLogin = _site.NewBrowser();
            fromLogin.Cookies.Add(new Uri(_site.Url), new Cookie("un", "remy"));
            fromLogin.Get("/test.aspx");
            fromLogin.Cookies.Add(new Uri(_site.Url), new Cookie("pwd", pwd.Value));
            Assert.Equal("/settings.aspx", fromLogin.Get("/login.aspx?RT=%2fsettings.aspx").Location);
            // Login by cookie also refuses an external RT.
            Assert.Equal("/watch_new.aspx", fromLogin.Get("/login.aspx?RT=http%3a%2f%2fexample.com%2f").Location);
            Assert.Equal("/watch_new.aspx", _site.NewBrowser().Submit("/login.aspx?RT=http%3a%2f%2fexample.com%2f", "Button1", "txtUsername", "remy", "txtPassword", "secret1").Location);

            var wrong = _site.NewBrowser();
            wrong.Cookies.Add(new Uri(_site.Url), new Cookie("un", "remy"));
            wrong.Cookies.Add(new Uri(_site.Url), new Cookie("pwd", "wrong"));
            Assert.StartsWith("/login.aspx?RT=", wrong.Get("/settings.aspx").Location);

            // test.aspx answers OK or NOK for the given credentials. The username ignores case.
            Assert.Equal("OK", wrong.Get("/test.aspx?un=Remy&pwd=secret1").Body);
            Assert.Equal("NOK", wrong.Get("/test.aspx?un=remy&pwd=wrong").Body);
        }

        [Fact]
        public void ForgottenPasswordMailsALinkThatSignsInForAnHour()
        {
            _site.NewUser("forgot");
            _site.NewUser("gone");
            _site.NewUser("kept");
            _site.Sql("UPDATE Users SET IsActive = 0 WHERE Username = 'gone'; UPDATE Users SET EnableReset = 0 WHERE Username = 'kept'");
            var b = _site.NewBrowser();
            Func<string, string> send = email => b.Submit("/login.aspx", "btnSendPassword", "txtEmailAddress", email).Body;
            // Before the sink is set up, a reset request reports that SMTP is missing.
            Assert.Contains("SMTP not configured.", send("forgot@example.com"));
            using (var sink = new SmtpSink())
            {
                sink.UseFor(_site);
                Assert.Contains("User account not found.", send("nobody@example.com"));
                Assert.Contains("Your account has been disabled by an administrator.", send("gone@example.com"));
                Assert.Contains("Password reset is disabled for this account (protected).", send("kept@example.com"));
                // The email lookup ignores case. The mail goes to the stored address.
                Assert.Contains("A password reset link has been sent.", send("FORGOT@Example.com"));
                string mail = sink.WaitFor(1);
                Assert.Contains("To: forgot@example.com", mail);
                var visitor = _site.NewBrowser();
                // Following the mailed link signs the visitor in and redirects to updateaccount.
                Assert.Equal("/updateaccount.aspx", visitor.Get(Regex.Match(mail, "/resetpassword.aspx\\?requestident=[^\"]+").Value).Location);
                Assert.Contains("value=\"forgot\"", visitor.Get("/updateaccount.aspx").Body);
            }

            Func<string, string> ident = username => _site.Sql("SELECT UserIdent FROM Users WHERE Username = '" + username + "'");
            // Builds a link without mail by encrypting "UserIdent|ticks", the format
            // resetpassword.aspx expects.
            Func<string, DateTime, Reply> reset = (userIdent, date) => _site.NewBrowser().Get("/resetpassword.aspx?requestident=" + b.Json("Encrypt", new { toEncrypt = userIdent + "|" + date.Ticks }));
            // 59 and 61 minutes sit on either side of the one-hour limit.
            Assert.Equal("/updateaccount.aspx", reset(ident("forgot"), DateTime.UtcNow.AddMinutes(-59)).Location);
            Assert.Contains("This link has expired.", reset(ident("forgot"), DateTime.UtcNow.AddMinutes(-61)).Body);
            Assert.Contains("This account has been removed.", reset(ident("gone"), DateTime.UtcNow).Body);
            Assert.Contains("Account not found.", reset(Guid.NewGuid().ToString(), DateTime.UtcNow).Body);
            // A value that doesn't decrypt to that format gets the old-link message.
            Assert.Contains("Reset failed - this is an old reset link.", _site.NewBrowser().Get("/resetpassword.aspx?requestident=garbled").Body);
        }

        private static Reply Update(Browser b, params string[] changes)
        {
            // "NOTCHANGED" in both password fields keeps the current password.
            var fields = new Dictionary<string, string> { { "txtUsername", "upd" }, { "txtEmailAddress", "upd@example.com" }, { "txtPassword", "NOTCHANGED" },
                { "txtPassword2", "NOTCHANGED" }, { "txtMobile", "" }, { "txtTimeZone", "0" }, { "chkPasswordReset", "on" } };
            // changes are name and value pairs that override the defaults.
            for (int i = 0; i < changes.Length; i += 2)
                fields[changes[i]] = changes[i + 1];
            return b.Submit("/updateaccount.aspx", "Button1", fields.SelectMany(f => new[] { f.Key, f.Value }).ToArray());
        }

        [Fact]
        public void UpdateAccountChecksEachFieldAndKeepsAnUnchangedPassword()
        {
            _site.NewUser("other", "secret1", "07700900077");
            var b = _site.NewUser("upd", "secret1");
            Assert.Contains("value=\"NOTCHANGED\"", b.Get("/updateaccount.aspx").Body);
            Assert.Contains("Username too short", Update(b, "txtUsername", "up").Body);
            Assert.Contains("Invalid Mobile Number", Update(b, "txtMobile", "12a").Body);
            Assert.Contains("Please enter a valid timezone", Update(b, "txtTimeZone", "15").Body);
            Assert.Contains("Please enter a valid email address.", Update(b, "txtEmailAddress", "upd").Body);
            // An update needs more than five characters, while newuser.aspx accepts three.
            Assert.Contains("Please enter a password (>5chars)", Update(b, "txtPassword", "abc", "txtPassword2", "abc").Body);
            Assert.Contains("Passwords do not match", Update(b, "txtPassword2", "other").Body);
            Assert.Contains("Username already exists", Update(b, "txtUsername", "Other").Body);
            Assert.Contains("Email address already exists", Update(b, "txtEmailAddress", "other@example.com").Body);
            Assert.Contains("Mobile number already exists", Update(b, "txtMobile", "+447700900077").Body);

            // "+5.5" is stored as 5.5. An empty chkPasswordReset sets EnableReset to 0.
            Assert.Contains("Your details have been updated", Update(b, "txtUsername", "upd2", "txtMobile", "+44 7700 900099", "txtTimeZone", "+5.5", "chkPasswordReset", "").Body);
            Assert.Equal("upd2|447700900099|5.5|0", _site.Sql("SELECT Username, MobileNumber, TimeZone, EnableReset FROM Users WHERE EmailAddress = 'upd@example.com'"));
            Assert.Equal("OK", b.Get("/test.aspx?un=upd2&pwd=secret1").Body);
            Assert.Equal("OK", b.Json("Unlock", new { password = "secret1" }));
            Assert.Contains("Your details have been updated", Update(b, "txtUsername", "upd2", "txtPassword", "newpass1", "txtPassword2", "newpass1").Body);
            Assert.Equal("OK", b.Get("/test.aspx?un=upd2&pwd=newpass1").Body);
            // After the change the old password fails.
            Assert.Equal("NOK", b.Get("/test.aspx?un=upd2&pwd=secret1").Body);
        }

        [Fact]
        public void SettingsListOwnAndSharedServersAndTheCounterResets()
        {
            var owner = _site.NewUser("owner");
            var viewer = _site.NewUser("viewer");
            // The object line uses the layout read by watchlive.aspx: type 2, id 1, active, name,
            // PTZ -1 in field 7, mic 1 in field 9.
            _site.Connect("owner", "secret1", 8080, "2,1,True,Front door,0,0,all,-1,True,1", "owner-pc");
            // AlertsSent 20 shows the rate-limit warning and its reset link.
            _site.Sql("UPDATE ObjectLists SET OverrideURL = 'http://cams.example:81/' WHERE ComputerName = 'owner-pc'; UPDATE Users SET AlertsSent = 20 WHERE Username = 'owner'");
            string page = owner.Get("/settings.aspx").Body;
            Assert.Contains("owner-pc on WAN Port 8080", page);
            Assert.Contains("value=\"http://cams.example:81/\"", page);
            Assert.Equal("/watch_new.aspx?msg=alert_counter_reset", owner.Get("/" + Regex.Match(page, "href=\"([^\"]*task=rac)\"").Groups[1].Value).Location);
            Assert.Equal("0", _site.Sql("SELECT AlertsSent FROM Users WHERE Username = 'owner'"));
            Assert.DoesNotContain("rate limit", owner.Get("/settings.aspx").Body);
            // Markup in the names checks that every place they appear is HTML-encoded.
            _site.Sql("UPDATE ObjectLists SET ComputerName = 'Tom & \"Jerry\" <b>', OverrideURL = 'http://cams.example/?a=\"b\"' WHERE ComputerName = 'owner-pc'");
            page = owner.Get("/settings.aspx").Body;
            Assert.Contains(">Tom &amp; &quot;Jerry&quot; &lt;b&gt;</a>", page);
            Assert.Contains("<b>Tom &amp; &quot;Jerry&quot; &lt;b&gt; on WAN Port 8080</b>", page);
            Assert.Contains("value=\"http://cams.example/?a=&quot;b&quot;\"", page);

            // Shares owner's servers with viewer. Accepting the invite creates viewer's Access
            // row.
            Assert.Equal("OK", owner.Json("SavePermissions", new { permissions = "-1|viewer@example.com|false|false|all" }));
            viewer.Get("/accept_invite.aspx?ident=" + _site.Sql("SELECT Ident FROM Accesses WHERE EmailAddress = 'viewer@example.com'"));
            string id = _site.Sql("SELECT a.ID FROM Accesses a JOIN Users u ON u.UserID = a.UserID WHERE u.Username = 'viewer'");
            // A shared account links by its Access row ID.
            Assert.Contains("<a href=\"watch_new.aspx?AccessID=" + id + "\" class=\"jq\">owner</a>", viewer.Get("/settings.aspx").Body);
            Assert.Contains("<a href=\"/account.aspx\"><span>Account</span></a>", viewer.Get("/mediaviewer.aspx").Body);
            _site.Sql("UPDATE Users SET Username = 'Tom & \"Jerry\" <b>' WHERE Username = 'owner'");
            Assert.Contains("class=\"jq\">Tom &amp; &quot;Jerry&quot; &lt;b&gt;</a>", viewer.Get("/settings.aspx").Body);
        }

        [Fact]
        public void TwitterAuthStoresTheTokensAndSendsTheGreeting()
        {
            var b = _site.NewUser("tweeter");
            var back = new Uri(b.Get("/account.aspx?task=twitter-auth").Location);
            string token = Regex.Match(back.Query, "oauth_token=(\\w+)").Groups[1].Value;
            Assert.Equal("/watch_new.aspx?msg=twitter_completed", b.Get(back.PathAndQuery).Location);
            Assert.Contains("twitter_oauthtoken=" + token, _site.Sql("SELECT Data FROM Users WHERE Username = 'tweeter'"));
            // The greeting is written to twitter.log in App_Data.
            Assert.Contains(token + " direct message to ", _site.AppData("twitter.log"));
            Assert.Contains("iSpy Central will send your alerts here.", _site.AppData("twitter.log"));
        }
    }
}
