using System;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The xUnit class fixture shares one Site across these tests, but a new instance of this class
    /// is built for each test. So the constructor's account set-up runs before every test.
    /// </summary>
    public class AdminTests : IClassFixture<Site>
    {
        private readonly Site _site;

        public AdminTests(Site site)
        {
            _site = site;
            // "admin" must be created before "plain": the first account on a new system becomes
            // the administrator, so this order decides which one can pass the admin gate.
            _site.NewUser("admin");
            _site.NewUser("plain");
        }

        /// <summary>
        /// Signs in through the login form with "secret1", the password every account in these
        /// tests signs in with.
        /// </summary>
        private Browser SignIn(string username)
        {
            var b = _site.NewBrowser();
            b.Submit("/login.aspx", "Button1", "txtUsername", username, "txtPassword", "secret1");
            return b;
        }

        [Fact]
        public void GateLetsOnlyTheAdministratorInAndMarksTheCurrentPage()
        {
            // A signed-out visitor is sent to login with the requested path URL-encoded in RT. A
            // signed-in non-administrator is sent to the root instead.
            Assert.Equal("/login.aspx?RT=%2fadmin%2fusers.aspx", _site.NewBrowser().Get("/admin/users.aspx").Location);
            Assert.Equal("/", SignIn("plain").Get("/admin/about.aspx").Location);

            var admin = SignIn("admin");
            Assert.Equal("/admin/config.aspx", admin.Get("/admin/").Location);
            var about = admin.Get("/admin/about.aspx");
            Assert.Contains("<h1>About</h1>", about.Body);
            // The current tab carries tabSelected and is followed directly by the sign-out link.
            // The access.aspx tab is not offered on this page.
            Assert.Contains("<a href=\"about.aspx\" class=\"tabSelected\">About</a><a href=\"../default.aspx?logout=1\"", about.Body);
            Assert.Contains("<a href=\"config.aspx\">Configuration</a>", about.Body);
            Assert.DoesNotContain("access.aspx", about.Body);
            Assert.Contains("<a href=\"users.aspx\" class=\"tabSelected\">Users</a>", admin.Get("/admin/users.aspx").Body);

            // Moving every account aside leaves Users empty, so the gate sends even a signed-in
            // administrator to newuser.aspx. The finally block puts the accounts back so the later
            // tests on the shared site still have them.
            _site.Sql("CREATE TABLE UsersAway AS SELECT * FROM Users; DELETE FROM Users");
            try
            {
                Assert.Equal("/newuser.aspx?RT=%2fadmin%2fabout.aspx", admin.Get("/admin/about.aspx").Location);
            }
            finally
            {
                _site.Sql("INSERT INTO Users SELECT * FROM UsersAway; DROP TABLE UsersAway");
            }
        }

        [Fact]
        public void ConfigListsTheEntriesButLicenseWithTheIdentSelected()
        {
            var body = SignIn("admin").Get("/admin/config.aspx?ident=SMTPPort").Body;
            Assert.Contains(" selected=\"selected\" help=\"Port of the SMTP server\">SMTPPort</option>", body);
            Assert.Contains("help=\"Address of this site, used in the links that mails carry\">URL</option>", body);
            // The License entry is left out of the list even though the other settings are shown.
            Assert.DoesNotContain(">License<", body);
            Assert.Contains("<p id=\"help\">Port of the SMTP server</p>", body);
            Assert.Contains(">25</textarea>", body);
            // Only the entry named by ident is selected, so exactly one selected attribute
            // appears.
            Assert.Equal(1, Regex.Matches(body, "selected=\"selected\"").Count);
        }

        [Fact]
        public void ConfigSavesTheChosenSettingForTheAdministratorOnly()
        {
            // The Contents row ID is what the ddlIdent drop-down posts as its value.
            string id = _site.Sql("SELECT ID FROM Contents WHERE Name = 'TwitterGreeting'");
            var admin = SignIn("admin");
            string page = admin.Get("/admin/config.aspx?ident=TwitterGreeting").Body;
            // The plain account replays the administrator's form, with its page state, and is sent
            // to the root.
            Assert.Equal("/", SignIn("plain").SubmitPage(page, "/admin/config.aspx?ident=TwitterGreeting", "btnSave", "ddlIdent", id, "txtValue", "plain was here").Location);
            Assert.Contains(">Hello from the porch</textarea>", admin.SubmitPage(page, "/admin/config.aspx?ident=TwitterGreeting", "btnSave", "ddlIdent", id, "txtValue", "Hello from the porch").Body);
            Assert.Equal("Hello from the porch", _site.Sql("SELECT Content FROM Contents WHERE Name = 'TwitterGreeting'"));
        }

        [Fact]
        public void UsersListsTheAccountsAndOnlyTheAdministratorDisablesOne()
        {
            _site.NewUser("doomed");
            string id = _site.Sql("SELECT UserID FROM Users WHERE Username = 'doomed'");
            // Signs "doomed" in from a new browser each time, so every call reflects the account's
            // current state.
            Func<Reply> signIn = () => _site.NewBrowser().Submit("/login.aspx", "Button1", "txtUsername", "doomed", "txtPassword", "secret1");
            Assert.Equal("/", SignIn("plain").Get("/admin/users.aspx?task=disable&id=" + id).Location);
            _site.NewUser("tom");
            _site.Sql("UPDATE Users SET Username = 'Tom & <b>Jerry</b>' WHERE Username = 'tom'");
            var admin = SignIn("admin");
            string page = admin.Get("/admin/users.aspx").Body;
            // Replays a __Page postback built from the page captured once, with the argument
            // "task:id", e.g. "disable:7".
            Func<Browser, string, Reply> press = (b, task) => b.SubmitPage(page, "/admin/users.aspx", "go", "__EVENTTARGET", "__Page", "__EVENTARGUMENT", task + ":" + id);
            // Row columns are username, email, two Yes/No columns and the action link. The fourth
            // column turns No once the account is disabled.
            Assert.Contains("<tr><td>doomed</td><td>doomed@example.com</td><td>No</td><td>Yes</td><td><a href=\"javascript:__doPostBack('__Page','disable:" + id + "')\">Disable</a></td></tr>", page);
            Assert.Contains("<tr><td>Tom &amp; &lt;b&gt;Jerry&lt;/b&gt;</td>", page);
            // A query-string task, a bare POST without the page's form state and a postback from a
            // second admin session are all sent. The sign-in that follows still succeeds, so none
            // of them disabled the account.
            admin.Get("/admin/users.aspx?task=disable&id=" + id);
            admin.Post("/admin/users.aspx", "application/x-www-form-urlencoded", "__EVENTTARGET=__Page&__EVENTARGUMENT=disable%3A" + id);
            press(SignIn("admin"), "disable");
            Assert.Equal("/watch_new.aspx", signIn().Location);
            // Only the postback from the administrator's own session takes effect. The row then
            // shows No and offers Enable.
            Assert.Contains("<td>doomed@example.com</td><td>No</td><td>No</td><td><a href=\"javascript:__doPostBack('__Page','enable:" + id + "')\">Enable</a>", press(admin, "disable").Body);
            Assert.Contains("Login Failed.", signIn().Body);
            press(admin, "enable");
            Assert.Equal("/watch_new.aspx", signIn().Location);
        }

        [Fact]
        public void LicensingShowsTheRefusalOfTheActivationServiceAndTheTrialLink()
        {
            var body = SignIn("admin").Get("/admin/licensing.aspx").Body;
            Assert.Contains("<div id=\"license\">This site is unlicensed: no licence is issued for this machine</div>", body);
            // The trial link carries the administrator's email and a forty-character upper-case
            // hex fp value.
            Assert.Matches("ispycentral.aspx\\?em=admin@example.com&fp=[0-9A-F]{40}\" target=\"_blank\" class=\"jq\">Start Trial</a>", body);
        }

        [Fact]
        public void ConnectionsListsTheServersOfTheLastTenMinutesAllBlocked()
        {
            _site.Connect("admin", "secret1", 8101, "", "cam-a");
            _site.Connect("plain", "secret1", 8102, "", "cam-b");
            _site.Connect("plain", "secret1", 8103, "", "cam-old");
            // Pushes cam-old's LastConnected eleven minutes back, in the same text format, so it
            // falls outside the ten-minute window.
            _site.Sql("UPDATE ObjectLists SET LastConnected = strftime('%Y-%m-%d %H:%M:%f', 'now', '-11 minutes') WHERE ComputerName = 'cam-old'");

            var body = SignIn("admin").Get("/admin/connections.aspx").Body;
            // No connections are available, so every listed server is marked blocked.
            Assert.Contains("You are using 0 of 0 available connections.", body);
            // The later connection (8102) is listed before the earlier one (8101).
            Assert.Matches("<tr title=\"inaccessible - insufficient licenses\" class=\"blocked\"><td>127.0.0.1</td><td>8102</td><td>[^<]+</td><td>cam-b</td><td>plain</td></tr>" +
                "<tr title=\"inaccessible - insufficient licenses\" class=\"blocked\"><td>127.0.0.1</td><td>8101</td><td>[^<]+</td><td>cam-a</td><td>admin</td></tr>\\s*</table>", body);
            Assert.DoesNotContain("cam-old", body);

            _site.NewUser("tom");
            _site.Sql("UPDATE Users SET Username = 'Tom & <b>Jerry</b>' WHERE Username = 'tom'");
            _site.Connect("Tom & <b>Jerry</b>", "secret1", 8104, "", "cam-t");
            Assert.Contains("<td>cam-t</td><td>Tom &amp; &lt;b&gt;Jerry&lt;/b&gt;</td>", SignIn("admin").Get("/admin/connections.aspx").Body);
        }

        [Fact]
        public void ApiListsTheAccountsKeysAndWhetherEachIsActive()
        {
            var admin = SignIn("admin");
            // Until a key exists, the keys table is not rendered at all.
            Assert.DoesNotContain("tblKeys", admin.Get("/admin/API.aspx").Body);
            Assert.Equal("OK", admin.Json("GenerateApiKey", new { appName = "viewer one" }));
            Assert.Equal("OK", admin.Json("GenerateApiKey", new { appName = "viewer two" }));
            // The plain account's key must not appear on the administrator's page.
            Assert.Equal("OK", SignIn("plain").Json("GenerateApiKey", new { appName = "plain app" }));
            Assert.Equal("OK", admin.Json("GenerateApiKey", new { appName = "Tom & <b>Jerry</b>" }));
            _site.Sql("UPDATE APIAccess SET Active = 0 WHERE Name = 'viewer two'");
            string key = _site.Sql("SELECT lower(AccessKey) FROM APIAccess WHERE Name = 'viewer one'");

            var body = admin.Get("/admin/API.aspx").Body;
            Assert.Contains("<tr><td>viewer one</td><td><span class=\"apiKey\"><a href=\"/monitor/user.aspx?APIKey=" + key + "#/page/api-access\">" + key + "</a></span></td><td>Active</td></tr>", body);
            Assert.Matches("<td>viewer two</td><td>.*?</td><td><b>Disabled</b></td>", body);
            Assert.Contains("<tr><td>Tom &amp; &lt;b&gt;Jerry&lt;/b&gt;</td>", body);
            Assert.DoesNotContain("plain app", body);
        }

        [Fact]
        public void AccessListsPermissionsGrantedBothWaysAndRemovesOnlyOwnOnes()
        {
            var admin = SignIn("admin");
            var plain = SignIn("plain");
            // Each line is id|email|flag|flag|mask, with id -1 for a new grant. The first flag
            // drives the chkAccess checkbox.
            Assert.Equal("OK", admin.Json("SavePermissions", new { permissions = "-1|friend@example.com|true|false|1,2\n-1|other@example.com|false|false|" }));
            Assert.Equal("OK", plain.Json("SavePermissions", new { permissions = "-1|admin@example.com|false|false|" }));
            // Ties plain's grant to UserID 1, the administrator here, so it shows in the "granted
            // to me" table.
            _site.Sql("UPDATE Accesses SET UserID = 1 WHERE EmailAddress = 'admin@example.com'");
            string friend = _site.Sql("SELECT ID FROM Accesses WHERE EmailAddress = 'friend@example.com'");
            string other = _site.Sql("SELECT ID FROM Accesses WHERE EmailAddress = 'other@example.com'");
            string toAdmin = _site.Sql("SELECT ID FROM Accesses WHERE EmailAddress = 'admin@example.com'");
            // Lower-cased to match the ident in the invite link shown on the page.
            string ident = _site.Sql("SELECT lower(Ident) FROM Accesses WHERE ID = " + friend);

            var body = admin.Get("/admin/access.aspx").Body;
            Assert.Contains("<tr><td>friend@example.com</td><td><input type=\"checkbox\" id=\"chkAccess" + friend + "\" checked=\"checked\"/></td><td><input type=\"text\" id=\"txtAccessMask" + friend + "\" value=\"1,2\"", body);
            Assert.Contains("<a href=\"javascript:SendLink(" + friend + ")\">Resend</a> | <a href=\"javascript:DenyAccess(" + friend + ")\">Delete</a>", body);
            Assert.Contains("/accept_invite.aspx?ident=" + ident + "</td>", body);
            Assert.Contains("<td><input type=\"checkbox\" id=\"chkAccess" + other + "\"/>", body);
            Assert.Contains("var ids = [" + friend + "," + other + "];", body);
            Assert.Contains("<table id=\"tblAccess2\"><tr><th>Person</th><th>Link</th></tr><tr><td>plain@example.com</td><td><a href=\"/monitor/timeline/?accessID=" + toAdmin + "\">", body);

            plain.Get("/admin/access.aspx?task=removeaccess&AccessID=" + friend);
            body = admin.Get("/admin/access.aspx?task=removeaccess&AccessID=" + friend).Body;
            Assert.DoesNotContain("friend@example.com", body);
            Assert.Contains("var ids = [" + other + "];", body);
            // The two counts are joined by a newline. The removed grant is gone, and the grant
            // made to the administrator is still there.
            Assert.Equal("0\n1", _site.Sql("SELECT COUNT(*) FROM Accesses WHERE ID = " + friend + "; SELECT COUNT(*) FROM Accesses WHERE ID = " + toAdmin));

            // The email and mask contain &, quotes and a tag. Both must come back HTML-encoded,
            // including inside the value attribute.
            Assert.Equal("OK", admin.Json("SavePermissions", new { permissions = "-1|Tom&Jerry@example.com|false|false|Tom & \"Jerry\" <b>" }));
            Assert.Contains("<tr><td>Tom&amp;Jerry@example.com</td>", body = admin.Get("/admin/access.aspx").Body);
            Assert.Contains(" value=\"Tom &amp; &quot;Jerry&quot; &lt;b&gt;\" ", body);
        }
    }

    /// <summary>
    /// This class has its own fixture, so dropping tables here does not disturb the sites of the
    /// other classes.
    /// </summary>
    public class UpdateDbTests : IClassFixture<Site>
    {
        private readonly Site _site;

        public UpdateDbTests(Site site)
        {
            _site = site;
        }

        [Fact]
        public void UpdateDbAddsTheMissingColumnsAndTablesWhichTheSiteCanThenUse()
        {
            var admin = _site.NewUser("admin");
            // With the API tables and two Users columns gone, key generation fails until updatedb
            // runs.
            _site.Sql("DROP TABLE APIAccess; DROP TABLE APIPermissions; ALTER TABLE Users DROP COLUMN UseSSL; ALTER TABLE Users DROP COLUMN Newsletter");
            Assert.NotEqual("OK", admin.Json("GenerateApiKey", new { appName = "viewer" }));

            // updatedb is fetched from a browser that has not signed in.
            var body = _site.NewBrowser().Get("/admin/updatedb.aspx").Body;
            Assert.Contains("Checking Table APIPermissions: Checking table: APIPermissions<br/>Created<br/>Checking Table APIAccess: Checking table: APIAccess<br/>Created", body);
            Assert.Contains("Checking field: Users/UseSSL<br/>Adding Fields:<br/> [Users/UseSSL]<br/> [Users/Newsletter]<br/>Finished", body);

            Assert.Equal("OK", admin.Json("GenerateApiKey", new { appName = "viewer" }));
            Assert.Equal("OK", admin.Json("GenerateApiKey", new { appName = "second" }));
            Assert.Equal("OK", admin.Json("AddApiPermission", new { id = 1 }));
            Assert.Equal("OK", admin.Json("AddApiPermission", new { id = 2 }));
            // The recreated tables number their rows from 1.
            Assert.Equal("1|viewer\n2|second\n1|1\n2|2", _site.Sql("SELECT Id, Name FROM APIAccess ORDER BY Id; SELECT Id, APIAccessID FROM APIPermissions ORDER BY Id"));
            Assert.Contains("<td>second</td>", admin.Get("/admin/API.aspx").Body);

            // A second run only reports that everything exists, so the page can be rerun.
            body = _site.NewBrowser().Get("/admin/updatedb.aspx").Body;
            Assert.Contains("APIPermissions<br/>Exists<br/>", body);
            Assert.Contains("APIAccess<br/>Exists<br/>", body);
            Assert.Contains("Already Exists", body);
        }
    }
}
