/*
 * Calls the site's .asmx web services by SOAP, and once by JSON, acting as a remote camera server.
 * Tests cover connecting and syncing, keep-alive pings, disconnecting, port tests, mail alerts,
 * text messages and tweets. Effects are checked through SQL on the site's database, the settings
 * page and log files in App_Data. Call and Ping wrap Site.Soap for the iSpySecure service, passing
 * alternating names and values.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Tests
{
    public class ServiceTests : IClassFixture<Site>
    {
        /// <summary>
        /// The object list is sent to Sync as it is, and the ObjectList column must hold it
        /// verbatim.
        /// </summary>
        private const string Objects = "2,1,True,Front door,0,0,all,-1,True,1\n1,1,True,Door mic,0,0,all";
        private readonly Site _site;

        public ServiceTests(Site site)
        {
            _site = site;
        }

        private string Call(string method, params object[] nameValues)
        {
            // nameValues alternate between element name and value; the text of the method's Result
            // element comes back.
            return _site.Soap("iSpySecure.asmx", method, nameValues).Value;
        }

        private string[] Ping(string username, int port)
        {
            return _site.Soap("iSpySecure.asmx", "PingAlive4", "username", username, "password", "secret1", "port", port, "ipv4", true, "ipexternal", "", "ipinternal", "").Elements().Select(e => e.Value).ToArray();
        }

        [Fact]
        public void ServicesAnswerSoapAndJson()
        {
            Assert.Equal("OK", _site.Soap("iSpyAPI.asmx", "Ping").Value);
            Assert.Equal("OK", Call("Ping"));
            Assert.Equal("127.0.0.1", Call("RemoteAddress"));
            Assert.Matches(@"^\d+\.\d+\.\d+\.\d+$", Call("ProductLatestVersionGet", "productId", 11));
            // A JSON call to the same service wraps its answer in a d property, as ASP.NET script
            // services do.
            Assert.Equal("{\"d\":\"OK\"}", _site.NewBrowser().Post("/Webservices/iSpySecure.asmx/Ping", "application/json; charset=utf-8", "{}").Body);
        }

        [Fact]
        public void ConnectAndSyncListTheServerWithItsObjects()
        {
            var b = _site.NewUser("conn");
            Assert.Equal("Login Failed", Call("Connect2", "username", "conn", "password", "wrong", "port", 8080, "identifier", "", "tryLoopBack", false,
                "version", "6", "computerName", "cam-pc", "bIPv4", true, "ipAddress", "", "affiliateID", 0));
            _site.Connect("conn", "secret1", 8080, Objects);
            // sqlite3 joins columns with |. The external address is the loopback the test calls
            // from, and the internal address and port are the fixed values Site.Connect syncs.
            Assert.Equal("127.0.0.1|192.168.0.5|8080|1|" + Objects, _site.Sql("SELECT IPAddress, Internal_IPAddress, Internal_Port, IsConnected, ObjectList FROM ObjectLists o JOIN Users u ON u.UserID = o.UserID WHERE Username = 'conn'"));
            Assert.Contains("cam-pc on WAN Port 8080", b.Get("/settings.aspx").Body);
        }

        [Fact]
        public void PingAliveKeepsAStaleServerListed()
        {
            var b = _site.NewUser("pinger");
            _site.Connect("pinger", "secret1", 8080, Objects, "ping-pc");
            // A backdated LastConnected hides the server from settings.aspx. A ping on its port
            // brings it back, and a port with no server answers Not connected.
            _site.Sql("UPDATE ObjectLists SET LastConnected = '2000-01-01 00:00:00' WHERE ComputerName = 'ping-pc'");
            Assert.DoesNotContain("ping-pc", b.Get("/settings.aspx").Body);
            Assert.Equal(new[] { "OK", "127.0.0.1" }, Ping("pinger", 8080));
            Assert.Contains("ping-pc", b.Get("/settings.aspx").Body);
            Assert.Equal(new[] { "Not connected" }, Ping("pinger", 8081));
        }

        [Fact]
        public void DisconnectTakesTheServerOffThePages()
        {
            var b = _site.NewUser("leaver");
            _site.Connect("leaver", "secret1", 8080, Objects, "leave-pc");
            Assert.Contains("leave-pc", b.Get("/settings.aspx").Body);
            Assert.Equal("OK", Call("Disconnect", "username", "leaver", "password", "secret1", "port", 8080));
            Assert.DoesNotContain("leave-pc", b.Get("/settings.aspx").Body);
        }

        [Fact]
        public void TestConnectionReportsAnOpenAndAClosedPort()
        {
            _site.NewUser("tester");
            // Port 0 makes the OS choose a free port, so the connection test has a real open port
            // to find.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint) listener.LocalEndpoint).Port;
            Func<string, string> test = ip => string.Join("|", _site.Soap("iSpySecure.asmx", "TestConnection2", "username", "tester", "password", "secret1", "port", port,
                "identifier", "", "tryLoopback", false, "bIPv4", true, "ipAddress", ip, "useSsl", false).Elements().Select(e => e.Value));
            Assert.Equal("OK|127.0.0.1:" + port + "|Connected", test("127.0.0.1"));
            Assert.Equal("OK|127.0.0.1:" + port + "|Connected", test("127.0.0.2"));
            listener.Stop();
            Assert.StartsWith("Failed|127.0.0.1:" + port + "|", test("127.0.0.1"));
        }

        [Fact]
        public void MailAlertsCarryTheImageAndStopAtTheLimit()
        {
            _site.NewUser("mailer");
            using (var sink = new SmtpSink())
            {
                sink.UseFor(_site);
                Assert.Equal("OK", Call("SendAlert", "username", "mailer", "password", "secret1", "emailAddress", "to@example.com", "alertSubject", "Motion", "alertBody", "moved"));
                Assert.Contains("Subject: Motion", sink.WaitFor(1));
                // A 900 KB zero-filled image is base64-encoded by Site.Soap and arrives as an
                // image.jpg attachment. AlertsSent then reads 2 after the two sends.
                Assert.Equal("OK", Call("SendFrameGrab", "username", "mailer", "password", "secret1", "emailAddress", "to@example.com", "subject", "Grab", "body", "b", "imageData", new byte[900 * 1024]));
                Assert.Contains("filename=image.jpg", sink.WaitFor(2));
                Assert.Equal("2", _site.Sql("SELECT AlertsSent FROM Users WHERE Username = 'mailer'"));

                // With AlertsSent at 19, one more send goes through and the next is refused with
                // an alert-limit message, leaving three messages in the sink. A bad password still
                // answers Login Failed.
                _site.Sql("UPDATE Users SET AlertsSent = 19 WHERE Username = 'mailer'");
                Assert.Equal("OK", Call("SendContent", "username", "mailer", "password", "secret1", "emailAddress", "to@example.com", "subject", "Last", "message", "m"));
                Assert.Contains("alert limit", Call("SendAlert", "username", "mailer", "password", "secret1", "emailAddress", "to@example.com", "alertSubject", "Over", "alertBody", "m"), StringComparison.OrdinalIgnoreCase);
                Assert.Equal(3, sink.Messages.Count);
                Assert.Equal("Login Failed", Call("SendAlert", "username", "mailer", "password", "bad", "emailAddress", "to@example.com", "alertSubject", "x", "alertBody", "m"));
            }
        }

        [Fact]
        public void TextMessagesSpendCreditsAndStopWithout()
        {
            _site.NewUser("texter");
            Func<string> sms = () => Call("SendSMS", "username", "texter", "password", "secret1", "smsNumber", "447700900001", "message", "hello");
            // A new account has no credits, so the send is refused and nothing is logged; AppData
            // gives "" for the missing sms.log.
            Assert.Contains("credits", sms());
            Assert.Equal("", _site.AppData("sms.log"));
            _site.Sql("UPDATE Users SET SMSCredits = 1 WHERE Username = 'texter'");
            // One credit pays for the MMS, logged with its 3-byte image size. Afterwards the count
            // is 0 and text is refused again.
            Assert.Equal("OK", Call("SendMMS", "username", "texter", "password", "secret1", "smsNumber", "447700900001", "message", "pic", "imageData", new byte[] { 1, 2, 3 }));
            Assert.Contains("to 447700900001 with an image of 3 bytes: pic", _site.AppData("sms.log"));
            Assert.Contains("credits", sms());
            Assert.Equal("0", _site.Sql("SELECT SMSCredits FROM Users WHERE Username = 'texter'"));
        }

        [Fact]
        public void TweetsNeedALinkedTwitterAccount()
        {
            var b = _site.NewUser("tweeter");
            Func<string> tweet = () => Call("SendTweet", "username", "tweeter", "password", "secret1", "message", "motion at the door");
            Assert.Contains("Twitter", tweet());
            // The twitter-auth task redirects to an absolute URL back on the site. Following its
            // path and query links the account, and the log line starts with the part after that
            // URL's last '='.
            string back = b.Get("/account.aspx?task=twitter-auth").Location;
            b.Get(new Uri(back).PathAndQuery);
            Assert.Equal("OK", tweet());
            Assert.Contains(back.Split('=').Last() + " status: motion at the door", _site.AppData("twitter.log"));
        }
    }
}
