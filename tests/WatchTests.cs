/*
 * Integration tests for the watch, media viewer, invitation and mobile pages, driven through the
 * shared Site fixture. Each test creates its own user names and server ports so that tests sharing
 * one Site do not see each other's servers. The usual setup is NewUser, then Connect with an
 * object list, then Get on a page and assertions on the HTML or the redirect. Sharing goes through
 * SavePermissions and accept_invite, and the resulting Accesses row id is passed back as AccessID.
 */
using System;
using System.Net;
using Xunit;

namespace Tests
{
    public class WatchTests : IClassFixture<Site>
    {
        /// <summary>
        /// One object per line, with comma-separated fields. The rendered JSON shows the first
        /// three fields as type, id and online flag, and the fourth as the name. The seventh is a
        /// group list, where EXCLUDE hides Back yard. The tenth names a paired microphone id, so
        /// Front door (1) folds in Door mic and only 2_1 and 2_3 reach WATCHINIT; -1 means no pair.
        /// </summary>
        private const string Objects = "2,1,True,Front door,0,0,garden,0,False,1\n1,1,True,Door mic,0,0,garden\n2,2,True,Back yard,0,0,EXCLUDE\n2,3,True,Garage,0,0,shed,0,True,-1";
        private readonly Site _site;

        public WatchTests(Site site)
        {
            _site = site;
        }

        /// <summary>
        /// Creates the user and connects a server on the given port with the password secret1,
        /// which the other tests also use. The browser is returned so a test can act as the owner.
        /// </summary>
        private Browser Owner(string name, int port, string objects = Objects)
        {
            var b = _site.NewUser(name);
            _site.Connect(name, "secret1", port, objects);
            return b;
        }

        /// <summary>
        /// The permission string has the form "-1|email|true|false|mask"; the last part is the
        /// group mask applied to the guest. The invite must be accepted by a different user,
        /// because accept_invite refuses the account's own owner (see the invitation test). The id
        /// returned is what pages take as AccessID.
        /// </summary>
        private string Share(Browser owner, string email, string mask, Browser guest)
        {
            Assert.Equal("OK", owner.Json("SavePermissions", new { permissions = "-1|" + email + "|true|false|" + mask }));
            // A successful claim answers with a redirect to watch_new.aspx rather than a page
            // body, so only Location is checked.
            Assert.Equal("/watch_new.aspx", guest.Get("/accept_invite.aspx?ident=" + _site.Sql("SELECT Ident FROM Accesses WHERE EmailAddress = '" + email + "'")).Location);
            return _site.Sql("SELECT ID FROM Accesses WHERE EmailAddress = '" + email + "'");
        }

        [Fact]
        public void WatchPopListsTheServerItsObjectsAndFileTreeOrTheNoServerPanel()
        {
            var body = Owner("popper", 8101).Get("/watch_pop.aspx").Body;
            // Port 8101 appears both as the section id and as each object's port, and the section
            // is named cam-pc when Connect is given no server name.
            Assert.Contains("{ section: \"cam-pc\", id: 8101, rowItems: [{name: \"Front door\",type: 2,id: 1,online: true,port: 8101,PTZ: 0", body);
            Assert.Contains("var WATCHINIT = [\"2_1_8101\",\"2_3_8101\"];", body);
            Assert.Contains("<span class=\"folder\">Garage</span>", body);
            Assert.Contains("id=\"fm_2_3_8101_grabs\">Grabs</span>", body);
            Assert.Contains("id=\"fm_logs_8101\">Logs</span>", body);
            // Back yard has EXCLUDE in its group field, so it is left out even for the owner.
            Assert.DoesNotContain("Back yard", body);

            // A user with no connected server gets the fallback panel instead of the watch layout.
            body = _site.NewUser("lonely").Get("/watch_pop.aspx").Body;
            Assert.Contains("No iSpy server is connected", body);
            Assert.DoesNotContain("<h1>Watch</h1>", body);

            // The name contains &, quotes and a tag, and it is passed as both the object name and
            // the server name, so both tree levels must come out HTML-encoded.
            const string tom = "Tom & \"Jerry\" <b>";
            var named = _site.NewUser("popname");
            _site.Connect("popname", "secret1", 8113, "2,1,True," + tom + ",0,0,x", tom);
            body = named.Get("/watch_pop.aspx").Body;
            Assert.Contains("<span class=\"folder\">Tom &amp; &quot;Jerry&quot; &lt;b&gt;</span><ul><li class=\"closed\"><span class=\"folder\">Tom &amp;", body);
            Assert.DoesNotContain("<b>", body);
            Assert.DoesNotContain("\"Jerry\"", body);
        }

        [Fact]
        public void InvitationIsClaimedOnceAndTheSharedAccountOpensForAVisitorWithoutServer()
        {
            var owner = Owner("sharer", 8102);
            Assert.Equal("OK", owner.Json("SavePermissions", new { permissions = "-1|guest@example.com|true|false|garden" }));
            string ident = _site.Sql("SELECT Ident FROM Accesses WHERE EmailAddress = 'guest@example.com'");
            // The owner opening their own invite is refused before the claim, so the invite is
            // still unclaimed for the guest.
            Assert.StartsWith("You cannot add an access permission to your own account.", owner.Get("/accept_invite.aspx?ident=" + ident).Body);
            var guest = _site.NewUser("guest");
            Assert.Equal("Link invalid - copy and paste from your email client instead.", guest.Get("/accept_invite.aspx?ident=x").Body);
            Assert.Equal("Access configuration not found - it may have been deleted.", guest.Get("/accept_invite.aspx?ident=" + Guid.NewGuid()).Body);
            // The ident is lower-cased here and still matches, so lookup of the ident does not
            // depend on case. This request claims it, and the next one with the original casing is
            // rejected.
            Assert.Equal("/watch_new.aspx", guest.Get("/accept_invite.aspx?ident=" + ident.ToLower()).Location);
            Assert.Equal("Access link already claimed", guest.Get("/accept_invite.aspx?ident=" + ident).Body);

            string id = _site.Sql("SELECT ID FROM Accesses WHERE EmailAddress = 'guest@example.com'");
            // The guest has no server of their own, so watch_pop redirects to the shared account's
            // AccessID view instead of showing the no-server panel.
            var moved = guest.Get("/watch_pop.aspx");
            Assert.Equal("/watch_pop.aspx?AccessID=" + id, moved.Location);
            var body = guest.Get(moved.Location).Body;
            // A shared view is marked read-only and as an access view for the page script.
            Assert.Contains("var READONLY=true;var ISACCESS=true;", body);
            Assert.Contains("<a href=\"watch_pop.aspx?AccessID=" + id + "\" class=\"jq active\">sharer</a>", body);
            // The mask "garden" keeps only Front door. Garage (group shed) and the owner-only Logs
            // folder do not appear.
            Assert.Contains("var WATCHINIT = [\"2_1_8102\"];", body);
            Assert.DoesNotContain("Garage", body);
            Assert.DoesNotContain("Logs", body);
        }

        [Fact]
        public void WatchNewMovesToMonitorUnlessTheOldVersionIsOnThenAsksForTheLicence()
        {
            var b = _site.NewUser("oldie");
            var moved = b.Get("/watch_new.aspx");
            // A 301 sends watch_new to /monitor by default. After the useoldversion content flag
            // is set, the same page asks for the licence instead.
            Assert.Equal(301, moved.Status);
            Assert.Equal("/monitor", moved.Location);
            _site.SetContent("useoldversion", "True");
            Assert.Equal("/admin/licensing.aspx", b.Get("/watch_new.aspx").Location);
        }

        [Fact]
        public void MediaViewerGivesTheClipUrlOnTheServerOrTheNoServerPanel()
        {
            var body = Owner("viewer", 8104).Get("/mediaviewer.aspx?port=8104&oid=1&ot=2&fn=clip.mp4").Body;
            string auth = _site.Sql("SELECT AuthenticationCode FROM ObjectLists WHERE Port = 8104").ToLower();
            // The clip parameters and the lower-cased authentication code of that server are
            // URL-encoded into a single query value for loadclip.mp4 on the server's LAN address.
            Assert.Contains("src=\"http://192.168.0.5:8080/loadclip.mp4?oid%3d1%26ot%3d2%26fn%3dclip.mp4%26auth%3d" + auth + "\"", body);
            Assert.DoesNotContain("No iSpy server", body);

            // A user with no server on that port gets the fallback panel and no video element.
            body = _site.NewUser("novideo").Get("/mediaviewer.aspx?port=8104&fn=clip.mp4").Body;
            Assert.Contains("No iSpy server is connected", body);
            Assert.DoesNotContain("<video", body);
        }

        [Fact]
        public void MobileSignInRemembersTheVisitorSignsOutAndMailsAResetLink()
        {
            _site.NewUser("walker");
            var b = _site.NewBrowser();
            Assert.Contains("Login Failed.", b.Submit("/mobile/default.aspx", "Button1", "txtUsername", "walker", "txtPassword", "wrong").Body);
            // slider2=on asks to be remembered, which sets the un and pwd cookies used below.
            Assert.Equal("/mobile/overview.aspx", b.Submit("/mobile/default.aspx", "Button1", "txtUsername", "walker", "txtPassword", "secret1", "slider2", "on").Location);
            // The lookup uses the https form of the site URL, and CookieContainer returns both
            // secure and non-secure cookies for https. The stored value must differ from the plain
            // password and be HttpOnly.
            var pwd = b.Cookies.GetCookies(new Uri(_site.Url.Replace("http:", "https:")))["pwd"];
            Assert.True(pwd.Value != "secret1" && pwd.HttpOnly);

            // A fresh browser with only the two cookies is signed in automatically.
            var back = _site.NewBrowser();
            back.Cookies.Add(new Uri(_site.Url), new Cookie("un", "walker"));
            back.Cookies.Add(new Uri(_site.Url), new Cookie("pwd", pwd.Value));
            // A local RT target is followed, while an absolute external URL is ignored and falls
            // back to overview.
            Assert.Equal("/mobile/watchall.aspx", back.Get("/mobile/default.aspx?RT=%2fmobile%2fwatchall.aspx").Location);
            Assert.Equal("/mobile/overview.aspx", back.Get("/mobile/default.aspx?RT=http%3a%2f%2fexample.com%2f").Location);
            Assert.Equal("/mobile/default.aspx", back.Get("/mobile/default.aspx?logout=1").Location);
            // After logout the username field is still prefilled, since only the sign-in is
            // cleared.
            Assert.Contains("value=\"walker\"", back.Get("/mobile/default.aspx").Body);
            // A protected mobile page sends an unsigned visitor back to sign-in, with the page
            // kept in RT.
            Assert.StartsWith("/mobile/default.aspx?RT=", back.Get("/mobile/overview.aspx").Location);

            using (var sink = new SmtpSink())
            {
                sink.UseFor(_site);
                var c = _site.NewBrowser();
                // An unknown address is reported as not found. A known one sends one mail, and
                // WaitFor(1) returns text holding the reset link.
                Assert.Contains("User account not found.", c.Submit("/mobile/default.aspx", "btnSendPassword", "txtEmailAddress", "nobody@example.com").Body);
                Assert.Contains("Password reset link has been sent", c.Submit("/mobile/default.aspx", "btnSendPassword", "txtEmailAddress", "walker@example.com").Body);
                Assert.Contains("resetpassword.aspx?requestident=", sink.WaitFor(1));
            }
        }

        [Fact]
        public void MobilePagesShowTheConnectedServer()
        {
            var b = Owner("mobi", 8106);
            string feed = "http://192.168.0.5:8080/livefeed?oid=";
            // Links and feeds carry port, object id and type id. The thumbnail feed adds thumb=1
            // and the auth code.
            Assert.Contains("<a href=\"detail.aspx?port=8106&id=3&otid=2\" data-ajax=\"false\"><img src=\"" + feed + "3&thumb=1&auth=", b.Get("/mobile/overview.aspx").Body);
            Assert.Contains("<li><a href=\"watchlive.aspx?port=8106&id=3&otid=2&back=detail\">Live</a></li><li><a href=\"talk.aspx?port=8106&id=3&otid=2\">Talk</a></li>",
                b.Get("/mobile/detail.aspx?port=8106&id=3&otid=2").Body);
            var live = b.Get("/mobile/watchlive.aspx?port=8106&id=1&otid=2&back=detail").Body;
            Assert.Contains("<h3>Front door</h3><img src=\"" + feed + "1&auth=", live);
            Assert.Contains("<a href=\"detail.aspx?port=8106&id=1&otid=2\"", live);
            Assert.Contains("WATCH = [\"2_1_8106\",\"2_3_8106\"]", b.Get("/mobile/watchall.aspx").Body);
            Assert.Contains("<h4>Garage</h4><a href=\"watchlive.aspx?port=8106&id=3&otid=2&back=livegrabs\"><img src=\"" + feed + "3&size=280x210&auth=", b.Get("/mobile/livegrabs.aspx").Body);
            Assert.Contains("<h1>Talk: Garage</h1>", b.Get("/mobile/talk.aspx?port=8106&id=3&otid=2").Body);
            Assert.Contains("<a href=\"showcommands.aspx?port=8106\" data-ajax=\"false\">cam-pc</a>", b.Get("/mobile/remotecommands.aspx").Body);
            Assert.Contains("var SERVERADDRESS=\"http://192.168.0.5:8080/\"", b.Get("/mobile/showcommands.aspx?port=8106").Body);
            // member.aspx and simple.aspx are only redirects to overview and livegrabs.
            Assert.Equal("/mobile/overview.aspx", b.Get("/mobile/member.aspx").Location);
            Assert.Equal("/mobile/livegrabs.aspx", b.Get("/mobile/simple.aspx").Location);
            Assert.Contains("You do not have permission", b.Get("/mobile/denied.aspx").Body);
            // Leading zeros in id and otid are dropped. An absolute back target is replaced by
            // overview.aspx rather than followed.
            live = b.Get("/mobile/watchlive.aspx?port=8106&id=01&otid=02&back=http://example.com/detail").Body;
            Assert.Contains("var OTID=2, OID=1,", live);
            Assert.Contains("<a href=\"overview.aspx?port=8106&id=1&otid=2\"", live);
            // A quote in back is HTML-encoded inside the link.
            Assert.Contains("href=\"a&quot;b.aspx", b.Get("/mobile/watchlive.aspx?port=8106&id=1&otid=2&back=a%22b").Body);
            Assert.Contains("var OTID=2, OID=3, PORT=8106;", b.Get("/mobile/talk.aspx?port=8106&id=03&otid=2").Body);
            // The port also accepts a leading zero (08106).
            Assert.Contains("OID=3, PORT=8106,", b.Get("/mobile/detail.aspx?port=08106&id=03&otid=2").Body);
            // A second server with a public address on another port must not change the address
            // served for port 8106.
            _site.Connect("mobi", "secret1", 8114, Objects, "pc-two", "203.0.113.9");
            Assert.Contains("SERVERADDRESS=\"http://192.168.0.5", b.Get("/mobile/showcommands.aspx?port=8106").Body);
            Assert.Contains("SERVERADDRESS=\"http://192.168.0.5", b.Get("/mobile/talk.aspx?port=8106&id=3&otid=2").Body);

            var odd = _site.NewUser("Tom&Jerry");
            // The odd user name, object names and server name test HTML encoding on each mobile
            // page.
            _site.Connect("Tom&Jerry", "secret1", 8113, "2,1,True,Tom & \"Jerry\" <b>,0,0,g,0,True,-1\n1,2,True,Mic <i>,0,0,g\n", "Tom's <PC>");
            string n = "Tom &amp; &quot;Jerry&quot; &lt;b&gt;</h";
            var ov = odd.Get("/mobile/overview.aspx").Body;
            Assert.Contains("<h3>" + n, ov);
            Assert.Contains("<h3>Mic &lt;i&gt;</h3>", ov);
            Assert.Contains("<h3>Tom&#39;s &lt;PC&gt;</h3><h4>" + n, odd.Get("/mobile/livegrabs.aspx").Body);
            // On remotecommands the apostrophe is removed from the server name rather than
            // encoded, while the other characters are still HTML-encoded.
            Assert.Contains(">Toms &lt;PC&gt;</a>", odd.Get("/mobile/remotecommands.aspx").Body);
            var all = odd.Get("/mobile/watchall.aspx").Body;
            Assert.Contains("section: \"Tom\\u0027s \\u003cPC\\u003e\"", all);
            Assert.Contains("\\\"Jerry\\\" \\u003cb\\u003e\";", all);
            Assert.Contains("\\\"Jerry\\\" \\u003cb\\u003e\",type: 2", all);
            Assert.Contains("name_8113=\"Tom\\u0027s", all);
            Assert.Contains("<p>Tom&#39;s &lt;PC&gt; - is", all);
            Assert.Contains("<h1>Talk: " + n, odd.Get("/mobile/talk.aspx?port=8113&id=1&otid=2").Body);
            Assert.Contains("<h1>" + n, odd.Get("/mobile/detail.aspx?port=8113&id=1&otid=2").Body);
            // Object 2 is a microphone (type 1), so asking for it as a camera (otid=2) is not
            // found.
            Assert.Contains("<h1>Not Found", odd.Get("/mobile/detail.aspx?port=8113&id=2&otid=2").Body);
            Assert.Contains("<h3>" + n, odd.Get("/mobile/watchlive.aspx?port=8113&id=1&otid=2").Body);
            Assert.Contains("find that camera", odd.Get("/mobile/watchlive.aspx?port=8113&id=2&otid=2").Body);
            // An empty mask still shares the account, and the owner's name is HTML-encoded in
            // mobi's overview.
            Share(odd, "mobi@example.com", "", b);
            Assert.Contains(">Tom&amp;Jerry</a>", b.Get("/mobile/overview.aspx").Body);

            var none = _site.NewUser("nomobi");
            Assert.Contains("No servers are connected", none.Get("/mobile/overview.aspx").Body);
            Assert.Contains("No servers are connected", none.Get("/mobile/watchlive.aspx?port=8106&id=1&otid=2").Body);
        }

        [Fact]
        public void AccessMaskShowsOnlyTheObjectsAndServersOfItsGroups()
        {
            // Groups are joined by &comma; inside a field. The Secret object carries both shed and
            // exclude.
            var owner = Owner("masker", 8107, "2,1,True,Porch,0,0,Yard&comma;Shed,0,False,-1\n2,2,True,Lawn,0,0,GARDEN,0,False,-1\n2,3,True,Secret,0,0,shed&comma;exclude,0,False,-1\n2,4,True,Attic,0,0,attic,0,False,-1\n2,5,True,Gate,0,0,yard&comma; shed");
            _site.Connect("masker", "secret1", 8108, "2,1,True,Loft,0,0,attic,0,False,-1", "pc-two");
            var guest = _site.NewUser("maskee");
            // The mask has spaces and different case from the group values, yet shed and garden
            // still match Porch (Shed) and Lawn (GARDEN). Secret stays hidden because of exclude,
            // Attic and Loft match no mask group, and pc-two has nothing left to show.
            string id = Share(owner, "maskee@example.com", " shed ,garden", guest);
            foreach (var page in new[] { "/watch_pop.aspx", "/mobile/livegrabs.aspx", "/mobile/watchall.aspx" })
            {
                var body = guest.Get(page + "?AccessID=" + id).Body;
                Assert.Contains("Porch", body);
                Assert.Contains("Lawn", body);
                Assert.DoesNotContain("Secret", body);
                Assert.DoesNotContain("Attic", body);
                Assert.DoesNotContain("Loft", body);
                // watchall may still name pc-two, so the server-name check is skipped there.
                if (!page.Contains("watchall"))
                    Assert.DoesNotContain("pc-two", body);
            }
            var own = owner.Get("/watch_pop.aspx").Body;
            // The owner sees every server and unmasked group, but exclude hides Secret from the
            // owner too.
            Assert.Contains("Attic", own);
            Assert.Contains("section: \"pc-two\"", own);
            Assert.DoesNotContain("Secret", own);
            // With no object list on port 8108, Gate (group "yard&comma; shed", with a space after
            // the separator) must still appear for the guest.
            _site.Sql("UPDATE ObjectLists SET ObjectList = NULL WHERE Port = 8108");
            Assert.Contains("Gate", guest.Get("/watch_pop.aspx?AccessID=" + id).Body);
        }

        [Fact]
        public void SharedAccountOpensFromTheMobileOverviewWithOnlyTheMaskedObjectsAndKeepsTheAccessId()
        {
            var olga = _site.NewUser("olga");
            var gus = _site.NewUser("gus");
            string id = Share(olga, "gus@example.com", "outside", gus);
            // A server with no object list must not break the access page, so it still answers
            // 200.
            _site.Connect("olga", "secret1", 8112, null);
            Assert.Equal(200, gus.Get("/mobile/access.aspx?AccessID=" + id).Status);
            // Shed cam has no group field, and Nursery is in inside, so the mask outside keeps
            // only Porch Cam and Porch mic.
            _site.Connect("olga", "secret1", 8112, "2,4,True,Shed cam,0,0\n2,1,True,Porch Cam,0,0,outside,0,False,-1\n2,2,True,Nursery,0,0,inside,0,False,-1\n1,3,True,Porch mic,0,0,outside");

            Assert.Contains("<a href=\"access.aspx?AccessID=" + id + "\" data-ajax=\"false\">olga</a>", gus.Get("/mobile/overview.aspx").Body);
            var body = gus.Get("/mobile/access.aspx?AccessID=" + id).Body;
            // Each link built from an access view carries AccessID, so the next page stays in the
            // shared account.
            Assert.Contains("<a href=\"detail.aspx?port=8112&id=1&otid=2&AccessID=" + id + "\" data-ajax=\"false\">", body);
            Assert.Contains("<h3>Porch Cam</h3>", body);
            Assert.DoesNotContain("Nursery", body);
            Assert.Contains("<a href=\"livegrabs.aspx?AccessID=" + id + "\"", body);
            Assert.Contains("<a href=\"watchlive.aspx?port=8112&id=1&otid=2&back=livegrabs&AccessID=" + id + "\">", gus.Get("/mobile/livegrabs.aspx?AccessID=" + id).Body);
            Assert.DoesNotContain("Shed cam", gus.Get("/mobile/livegrabs.aspx?AccessID=" + id).Body);
            Assert.Contains("name: \"Porch Cam\"", gus.Get("/mobile/watchall.aspx?AccessID=" + id).Body);
        }

        [Fact]
        public void PairedMicrophoneIsFoldedIntoItsCamera()
        {
            // Porch names microphone 2 in its last field, and Spare mic is offline.
            var b = Owner("pairer", 8109, "2,4,True,Porch,0,0,,0,False,2\n1,2,True,Porch mic,0,0,\n1,3,False,Spare mic,0,0,");
            var pop = b.Get("/watch_pop.aspx").Body;
            // The pairing is emitted as pair_port_type_mic=camera. The paired mic leaves
            // WATCHINIT, while the unpaired Spare mic stays.
            Assert.Contains("var pair_8109_1_2=4;", pop);
            Assert.Contains("var WATCHINIT = [\"2_4_8109\",\"1_3_8109\"];", pop);
            // An offline mic gets PTZ -1 and the mic_off thumbnail.
            Assert.Contains("{name: \"Spare mic\",type: 1,id: 3,online: false,port: 8109,PTZ: -1,color:\"#fff\",thumbURL:\"watchpage/mic_off.png\"", pop);
            var all = b.Get("/mobile/watchall.aspx").Body;
            Assert.Contains("var pair_8109_1_2=4;", all);
            Assert.Contains("WATCH = [\"2_4_8109\",\"1_3_8109\"]", all);
            var overview = b.Get("/mobile/overview.aspx").Body;
            Assert.DoesNotContain("Porch mic", overview);
            Assert.Contains("<img src=\"micoff.jpg\"/><h3>Spare mic</h3>", overview);
            // Listen on the camera plays its paired mic id, 2.
            Assert.Contains("onclick=\"playaudio(2)\">Listen</a>", b.Get("/mobile/watchlive.aspx?port=8109&id=4&otid=2&back=overview").Body);
        }

        [Fact]
        public void ServerAddressIsTheOverrideElseTheLanFromTheServersOwnAddressElseThePublicOne()
        {
            var b = Owner("router", 8110);
            _site.Connect("router", "secret1", 8111, Objects, "away-pc", "203.0.113.9");
            var pop = b.Get("/watch_pop.aspx").Body;
            // Port 8110 was connected without an address and gets the LAN URL. Port 8111 was given
            // a public address and gets that address with its own port, marked not LAN.
            Assert.Contains("var server_8110=\"http://192.168.0.5:8080/\";var server_8110_lan=true;", pop);
            Assert.Contains("var server_8111=\"http://203.0.113.9:8111/\";var server_8111_lan=false;", pop);

            b.Cookies.Add(new Uri(_site.Url), new Cookie("uselanip", "False"));
            Assert.Contains("var server_8110=\"http://127.0.0.1:8110/\";var server_8110_lan=false;", b.Get("/watch_pop.aspx").Body);
            Assert.Contains("var SERVERURL = \"http://127.0.0.1:8110/\";", b.Get("/mediaviewer.aspx?port=8110").Body);

            string auth = _site.Sql("SELECT AuthenticationCode FROM ObjectLists WHERE Port = 8110");
            // The settings are keyed by the server's authentication code. Once an override URL is
            // saved, it takes precedence over both the LAN and the public address.
            Assert.Equal("OK", b.Json("SaveServerSettings", new { auth, overrideURL = "https://cams.example.com/live/", useLAN = true, notify = false }));
            Assert.Contains("var SERVERURL = \"https://cams.example.com/live/\";", b.Get("/mediaviewer.aspx?port=8110").Body);
        }
    }
}
