/*
 * Exercises the monitor pages and the UserAdmin JSON methods through Browser: login redirects,
 * registration with its anti-spam token, sharing a server by mail invitation, API keys and their
 * permissions, and account services. All tests in the class share one Site, so accounts made by
 * one test stay for the others, and the tests use distinct usernames. Request bodies come from the
 * Register and Update helpers. Config fetches the JSON that Config.aspx serves, and At walks the
 * deserialized dictionaries and arrays.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using Xunit;

namespace Tests
{
    public class MonitorTests : IClassFixture<Site>
    {
        private readonly Site _site;

        public MonitorTests(Site site)
        {
            _site = site;
        }

        /// <summary>
        /// Signed out, default.aspx redirects to the bare login page, while user.aspx passes its
        /// own path, URL-encoded, in RT. After sign-in, login.aspx sends the visitor to /monitor
        /// even when RT names an absolute outside URL.
        /// </summary>
        [Fact]
        public void SignedOutVisitorsGoToLoginAndSignedInOnesMeetTheLicenceCheck()
        {
            var b = _site.NewBrowser();
            Assert.Equal("/monitor/login.aspx", b.Get("/monitor/default.aspx").Location);
            Assert.Equal("/monitor/login.aspx?RT=%2fmonitor%2fuser.aspx", b.Get("/monitor/user.aspx").Location);
            _site.NewUser("gate");
            // Two-letter usernames and passwords each fail a length check with their own code,
            // before any password comparison that would give NOK.
            Assert.Equal("v.UsernameShort", b.Json("Login2", new { username = "ga", password = "secret1" }));
            Assert.Equal("v.PasswordShort", b.Json("Login2", new { username = "gate", password = "se" }));
            Assert.Equal("NOK", b.Json("Login2", new { username = "gate", password = "wrong1" }));
            Assert.Equal("OK", b.Json("Login2", new { username = "gate", password = "secret1" }));
            Assert.Equal("/admin/licensing.aspx", b.Get("/monitor/default.aspx?task=lock").Location);
            Assert.Equal("/monitor", b.Get("/monitor/login.aspx").Location);
            Assert.Equal("/monitor", b.Get("/monitor/login.aspx?RT=http%3a%2f%2fexample.com%2f").Location);
            Assert.Contains("<dd id=\"email\">gate@example.com</dd>", b.Get("/monitor/app/pages/account.aspx").Body);
            b.Cookies.Add(new Cookie("un", "gate", "/", "127.0.0.1"));
            Assert.Contains("value=\"gate\"", b.Get("/monitor/app/pages/login.aspx").Body);
        }

        [Fact]
        public void RegisterShareAuthoriseAnApiKeyAndReadTheServersThroughTheApi()
        {
            var alice = _site.NewBrowser();
            var bob = _site.NewBrowser();
            string ta = PageToken(alice), tb = PageToken(bob);
            // Both tokens are fetched first so one wait ages them both past the six-second minimum
            // the registration test shows; a token used sooner gets v.AntiSpamFailed.
            Thread.Sleep(6000);
            Assert.Equal("OK", Register(alice, "alice", ta));
            Assert.Equal("OK", Register(bob, "bob", tb));
            using (var sink = new SmtpSink())
            {
                sink.UseFor(_site);
                // Invitation links start with this URL setting, and the regex on the mail below
                // expects the site's own URL as the prefix.
                _site.SetContent("URL", _site.Url + "/");
                // Each permission line is id|email|flag|flag|mask, and id -1 adds a new entry. The
                // mask holds a double quote so the JSON round trip can be checked on the config
                // read back.
                Assert.Equal("OK", alice.Json("SavePermissions", new { permissions = "-1|bob@example.com|false|false|a\"b" }));
                var mail = sink.WaitFor(1);
                Assert.Contains("To: bob@example.com", mail);
                // Group 1 keeps only the path and query of the accept_invite link, because
                // Browser.Get prepends Site.Url itself; opening it as the invited account accepts
                // the share.
                bob.Get(Regex.Match(mail, "<a href=\"" + Regex.Escape(_site.Url) + "(/accept_invite.aspx\\?ident=[0-9a-f-]+)\"").Groups[1].Value);
            }
            _site.Connect("alice", "secret1", 8090, "<objects />", "alice-pc");
            // The invited account's config lists the inviter's connected server, and its
            // accessServers entry shows the invited address and the mask with the quote intact.
            var config = Config(bob, "");
            Assert.Equal("alice-pc", At(config, "connectedServers", 0, "name"));
            Assert.Equal("bob@example.com", At(config, "accessServers", 0, "email"));
            Assert.Equal("a\"b", At(config, "accessServers", 0, "accessMask"));

            Assert.Equal("OK", bob.Json("GenerateApiKey", new { appName = "Viewer" }));
            // lower() matches the key to the lowercase form the visitor puts in the APIKey query.
            string key = _site.Sql("SELECT lower(AccessKey) FROM APIAccess WHERE Name = 'Viewer'");
            var visitor = _site.NewBrowser();
            // An anonymous visit to user.aspx with the key is redirected to login. The Location is
            // kept and replayed after sign-in, which then lands on the api-access page with the
            // key still in the query.
            string login = visitor.Get("/monitor/user.aspx?APIKey=" + key).Location;
            Assert.Equal("OK", visitor.Json("Login2", new { username = "alice", password = "secret1" }));
            Assert.Equal("/monitor/user.aspx?APIKey=" + key + "#/page/api-access", visitor.Get(login).Location);
            var page = visitor.Get("/monitor/app/pages/api-access.aspx").Body;
            Assert.Contains("<strong>Viewer</strong>", page);
            // The permission id comes from the AddApiPermission call written into the page's
            // script, and the token then appears in a code element once it is granted.
            int id = int.Parse(Regex.Match(page, "AddApiPermission', (\\d+)").Groups[1].Value);
            Assert.Equal("OK", visitor.Json("AddApiPermission", new { id }));
            string token = Regex.Match(visitor.Get("/monitor/app/pages/api-access.aspx").Body, "<code>(\\w+)</code>").Groups[1].Value;
            // The API takes the token and key alone from a fresh browser and returns the granting
            // account's servers.
            Assert.Equal("alice-pc", At(new JavaScriptSerializer().DeserializeObject(Api(token, key)), "configuration", "connectedServers", 0, "name"));
            // With a null object list only Connect2 runs, renaming the server on the same port to
            // a name holding a quote; the API JSON must still parse and give the name back
            // unchanged.
            _site.Connect("alice", "secret1", 8090, null, "a\"b");
            Assert.Equal("a\"b", At(new JavaScriptSerializer().DeserializeObject(Api(token, key)), "configuration", "connectedServers", 0, "name"));

            // The access id comes from the config read before the API steps. The sharing owner's
            // DeleteServer on it gets v.CompleteFields, while the invited account's call removes
            // it and empties its accessServers.
            int access = (int) At(config, "accessServers", 0, "id");
            Assert.Equal("v.CompleteFields", alice.Json("DeleteServer", new { iSpyAccessID = access }));
            Assert.Equal("OK", bob.Json("DeleteServer", new { iSpyAccessID = access }));
            Assert.Empty((object[]) At(Config(bob, ""), "accessServers"));
        }

        [Fact]
        public void RegisterTakesATokenBetweenSixSecondsAndOneHundredMinutesOldAndChecksTheFields()
        {
            var b = _site.NewBrowser();
            Assert.Equal("v.AntiSpamFailed", Register(b, "early", PageToken(b)));
            Assert.Equal("v.AntiSpamFailed", Register(b, "late", Aged(b, 6100)));
            string t = Aged(b, 60);
            // With country -1, a number starting with + gives v.EnterMobile and one starting with
            // 0 gives v.SelectCountry. With country 44, a letter in the number gives
            // v.InvalidMobile.
            Assert.Equal("v.EnterMobile", Register(b, "reg", t, "+44 7700"));
            Assert.Equal("v.SelectCountry", Register(b, "reg", t, "07700"));
            Assert.Equal("v.InvalidMobile", Register(b, "reg", t, "077a", "44"));
            Assert.Equal("v.InvalidEmail", Register(b, "reg", t, "", "-1", "reg@"));
            Assert.Equal("v.UsernameShort", Register(b, "re", t));
            Assert.Equal("v.PasswordMatch", Register(b, "reg", t, "", "-1", null, "other1"));
            // The mobile is stored normalised: "(0)7700 900-123" with country 44 loses the
            // brackets, the spaces, the dash and the leading 0, so 44 + 7700900123 gives
            // 447700900123. That is why 7700900123 with 44 later counts as an existing mobile.
            Assert.Equal("OK", Register(b, "reg", t, "(0)7700 900-123", "44"));
            Assert.Equal("447700900123", At(Config(b, ""), "accountDetails", "mobileNumber"));
            // A taken username fails even with a new address, and a taken address fails even with
            // a new username.
            Assert.Equal("v.UsernameExists", Register(b, "reg", t, "", "-1", "reg2@example.com"));
            Assert.Equal("v.EmailExists", Register(b, "reg2", t, "", "-1", "reg@example.com"));
            Assert.Equal("v.MobileExists", Register(b, "reg2", t, "7700900123", "44", "reg2@example.com"));
        }

        [Fact]
        public void SavePermissionsAddsNewEmailsOnceUpdatesListedIdsAndDropsTheRest()
        {
            Assert.Equal("v.NotSignedIn", _site.NewBrowser().Json("SavePermissions", new { permissions = "" }));
            var owner = _site.NewUser("owner");
            // An unparseable address answers InvalidEmail with no v. prefix, unlike the other
            // codes.
            Assert.Equal("InvalidEmail", owner.Json("SavePermissions", new { permissions = "-1|nomail|false|false|all" }));
            using (var sink = new SmtpSink())
            {
                sink.UseFor(_site);
                // Of five lines, two add the same address, so only the first is kept, with
                // readOnly false. A line of two fields and a line with id 0 and no address are
                // left out. The two new addresses send two mails.
                Assert.Equal("OK", owner.Json("SavePermissions", new { permissions = "-1|p1@example.com|false|false|all\n-1|p1@example.com|true|false|x\n-1|p2@example.com|true|false|1,2\nshort|line\n0||true|false|x" }));
                sink.WaitFor(2);
                Assert.Equal(2, sink.Messages.Count);
            }
            // With subset=accessPermissions, Config.aspx returns a bare array instead of the full
            // object, hence the cast to object[].
            var list = (object[]) Config(owner, "?subset=accessPermissions");
            Assert.Equal(2, list.Length);
            Assert.Equal("p1@example.com", At(list, 0, "email"));
            Assert.Equal(false, At(list, 0, "readOnly"));
            Assert.Equal("1,2", At(list, 1, "accessMask"));
            // Sending only the first entry's id updates that entry in place and removes the other
            // one, which is not listed.
            Assert.Equal("OK", owner.Json("SavePermissions", new { permissions = At(list, 0, "id") + "|p1@example.com|true|false|cams" }));
            list = (object[]) Config(owner, "?subset=accessPermissions");
            Assert.Single(list);
            Assert.Equal(true, At(list, 0, "readOnly"));
            Assert.Equal("cams", At(list, 0, "accessMask"));
            Assert.Equal("OK", owner.Json("SavePermissions", new { permissions = "-1|jo,e@example.com|false|false|all" }));
            Thread.Sleep(1000);
            Assert.Single((object[]) Config(owner, "?subset=accessPermissions"));
        }

        [Fact]
        public void ApiKeysAreCheckedByNameKeyTokenAndState()
        {
            Assert.Equal("Not signed in", _site.NewBrowser().Json("GenerateApiKey", new { appName = "Checks" }));
            var dev = _site.NewUser("dev");
            // A name padded with spaces to four characters is refused as too short, and 31
            // characters are refused as too long.
            Assert.Equal("Application name is too short", dev.Json("GenerateApiKey", new { appName = " ab " }));
            Assert.Equal("Application name is too long (30 chars max)", dev.Json("GenerateApiKey", new { appName = new string('x', 31) }));
            Assert.Equal("OK", dev.Json("GenerateApiKey", new { appName = "Checks" }));
            Assert.Equal("Application name is taken", dev.Json("GenerateApiKey", new { appName = "Checks" }));
            string key = _site.Sql("SELECT lower(AccessKey) FROM APIAccess WHERE Name = 'Checks'");
            // The APIAccess Id is read back to call AddApiPermission directly and to switch the
            // row's Active flag below.
            int id = int.Parse(_site.Sql("SELECT Id FROM APIAccess WHERE Name = 'Checks'"));

            var user = _site.NewUser("grantor");
            // The api-access page judges the key last given to user.aspx in this browser: none
            // gives Invalid link, and a random GUID gives AccessKey is invalid.
            Assert.Contains("Invalid link", user.Get("/monitor/app/pages/api-access.aspx").Body);
            user.Get("/monitor/user.aspx?APIKey=" + Guid.NewGuid());
            Assert.Contains("AccessKey is invalid", user.Get("/monitor/app/pages/api-access.aspx").Body);
            user.Get("/monitor/user.aspx?APIKey=" + key);
            Assert.Equal("v.NotSignedIn", _site.NewBrowser().Json("AddApiPermission", new { id }));
            Assert.Equal("OK", user.Json("AddApiPermission", new { id }));
            string token = _site.Sql("SELECT Token FROM APIPermissions WHERE APIAccessID = " + id);
            // The granting account has no servers, so the API answers an empty connectedServers
            // list.
            Assert.Equal("{\"configuration\": {\"connectedServers\":[]}}", Api(token, key));
            Assert.Equal("{\"error\":\"API key is invalid\"}", Api(token, Guid.NewGuid().ToString()));
            Assert.Equal("{\"error\":\"Token not found\"}", Api("nope", key));
            _site.Sql("UPDATE APIAccess SET Active = 0 WHERE Id = " + id);
            Assert.Equal("{\"error\":\"API access is disabled\"}", Api(token, key));
            Assert.Contains("Access to this provider has been disabled", user.Get("/monitor/app/pages/api-access.aspx").Body);
            // Access is re-enabled before the permission is deleted, so the final Token not found
            // comes from the deletion and not from the disabled state.
            _site.Sql("UPDATE APIAccess SET Active = 1 WHERE Id = " + id);
            string permission = _site.Sql("SELECT Id FROM APIPermissions WHERE APIAccessID = " + id);
            Assert.Equal("OK", user.Json("DeleteApiPermission", new { id = int.Parse(permission) }));
            Assert.Equal("{\"error\":\"Token not found\"}", Api(token, key));
        }

        [Fact]
        public void AccountServicesUpdateRecoverUnlockAndKeepServerSettings()
        {
            var b = _site.NewUser("acct");
            _site.NewUser("other");
            var anon = _site.NewBrowser();
            using (var sink = new SmtpSink())
            {
                sink.UseFor(_site);
                // Recover needs a well-formed address that belongs to an account, then mails a
                // resetpassword.aspx link to it.
                Assert.Equal("v.InvalidEmail", anon.Json("Recover", new { email = "acct" }));
                Assert.Equal("v.NotFound", anon.Json("Recover", new { email = "none@example.com" }));
                Assert.Equal("OK", anon.Json("Recover", new { email = "acct@example.com" }));
                Assert.Contains("resetpassword.aspx?requestident=", sink.WaitFor(1));
            }
            Assert.Equal("v.NotSignedIn", anon.Json("Update", Update("1", "acct@example.com")));
            Assert.Equal("v.InvalidTimezone", b.Json("Update", Update("+15", "acct@example.com")));
            Assert.Equal("v.EmailExists", b.Json("Update", Update("1", "other@example.com")));
            // "+15" is refused as a timezone, but "+5.5" is stored and read back as the decimal
            // 5.5. Update also sends enableReset false, which turns off recovery for the account.
            Assert.Equal("OK", b.Json("Update", Update("+5.5", "acct@example.com")));
            var details = At(Config(b, ""), "accountDetails");
            Assert.Equal(5.5m, At(details, "timeZone"));
            Assert.Equal(false, At(details, "enablePasswordReset"));
            Assert.Equal("v.PasswordResetDisabled", anon.Json("Recover", new { email = "acct@example.com" }));

            // Unlock finds the account through the un cookie: an anonymous browser without it
            // times out, and one with it unlocks with the right password.
            Assert.Equal("v.TimedOut", anon.Json("Unlock", new { password = "secret1" }));
            Assert.Equal("v.LoginFailed", b.Json("Unlock", new { password = "wrong1" }));
            anon.Cookies.Add(new Cookie("un", "acct", "/", "127.0.0.1"));
            Assert.Equal("OK", anon.Json("Unlock", new { password = "secret1" }));

            _site.Connect("acct", "secret1", 8091, "<objects />");
            // SaveServerSettings finds the server by its lowercased AuthenticationCode, and the
            // reauth subset finds it by ObjectLists ID; an id of 0 yields a one-element array
            // holding an error.
            string auth = _site.Sql("SELECT lower(AuthenticationCode) FROM ObjectLists WHERE Port = 8091");
            string server = _site.Sql("SELECT ID FROM ObjectLists WHERE Port = 8091");
            Assert.Equal("v.URLInvalid", b.Json("SaveServerSettings", new { auth, overrideURL = "not a url", useLAN = true, notify = false }));
            Assert.Equal("OK", b.Json("SaveServerSettings", new { auth, overrideURL = "http://cams.example.com/", useLAN = true, notify = false }));
            Assert.Equal("http://cams.example.com/", At(Config(b, ""), "connectedServers", 0, "overrideURL"));
            Assert.Equal(auth, At(Config(b, "?subset=reauth&id=" + server), 0, "auth"));
            Assert.Equal("Server not found", At(Config(b, "?subset=reauth&id=0"), 0, "error"));
        }

        /// <summary>
        /// Fixed Update fields for the acct account, with only the timezone and the address
        /// varying; passwordConfirm matches and enableReset is false.
        /// </summary>
        private static object Update(string timeZone, string email)
        {
            return new { username = "acct", password = "secret1", passwordConfirm = "secret1", email, phoneNumber = "", timeZone, enableReset = false, newsletter = false, useSSL = false };
        }

        /// <summary>
        /// A fresh browser each time, so API calls carry no session cookie and only the token and
        /// key in the query count.
        /// </summary>
        private string Api(string token, string key)
        {
            return _site.NewBrowser().Get("/api/API.aspx?token=" + token + "&apiKey=" + key).Body;
        }

        private static string PageToken(Browser b)
        {
            // The anti-spam token sits HTML-encoded in the hidden test input of the register page,
            // so it is decoded before being posted back.
            return HttpUtility.HtmlDecode(Regex.Match(b.Get("/monitor/app/pages/register.aspx").Body, "id=\"test\" name=\"test\" value=\"([^\"]*)\"").Groups[1].Value);
        }

        private static string Aged(Browser b, int seconds)
        {
            // The Encrypt method turns a UTC tick count into a token. Subtracting seconds
            // backdates it; for example, 60 makes a token one minute old. The reply is URL-decoded
            // before use.
            return HttpUtility.UrlDecode(b.Json("Encrypt", new { toEncrypt = DateTime.UtcNow.AddSeconds(-seconds).Ticks.ToString() }));
        }

        private static string Register(Browser b, string username, string test, string phoneNumber = "", string countryCode = "-1", string email = null, string passwordConfirm = "secret1")
        {
            return b.Json("Register", new { username, password = "secret1", passwordConfirm, email = email ?? username + "@example.com", phoneNumber, countryCode, test });
        }

        private static object Config(Browser b, string query)
        {
            // query is empty for the full object or a subset query. The result is a Dictionary or
            // an object[], as JavaScriptSerializer builds it.
            return new JavaScriptSerializer().DeserializeObject(b.Get("/monitor/app/js/Config.aspx" + query).Body);
        }

        private static object At(object json, params object[] path)
        {
            // An int step indexes an object[] and a string step indexes a Dictionary; for example,
            // "accessServers", 0, "email" reads the first entry's email. A wrong step type throws
            // InvalidCastException, and a missing key throws KeyNotFoundException.
            foreach (var p in path)
                json = p is int ? ((object[]) json)[(int) p] : ((Dictionary<string, object>) json)[(string) p];
            return json;
        }
    }
}
