/*
 * Runs the web site as a separate process for each test class, and gives the tests ways to drive
 * it. Site copies web/ to a temp folder without logs or database, starts start.sh on free ports,
 * and polls until the home page answers 200. It also offers SQL through the sqlite3 tool, SOAP
 * calls and account setup. Browser sends plain HTTP with its own cookies, never follows redirects,
 * and fills in Web Forms. SmtpSink is a minimal SMTP listener whose address is written into the
 * site's settings. Test parallelization is off for the assembly, so tests run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using System.Xml.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The site started as start.sh starts it, on a free port, from a copy of web/ with a database of its own.
    /// </summary>
    public class Site : IDisposable
    {
        /// <summary>
        /// Temp copy of web/ that the site serves from; it is deleted in Dispose.
        /// </summary>
        public readonly string Root;
        /// <summary>
        /// Base address without a trailing slash; paths appended to it start with "/".
        /// </summary>
        public readonly string Url;
        private readonly Process _process;

        public Site()
        {
            // The repository root is four levels above the test binaries' folder.
            string repo = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
            Root = Path.Combine(Path.GetTempPath(), "ispy-" + Guid.NewGuid().ToString("N"));
            // Root does not exist yet, so cp -r creates it as the copy of web/ rather than nesting
            // web/ inside it.
            Run("cp", "-r " + Path.Combine(repo, "web") + " " + Root);
            // Removing the copied logs and database starts the site with no accounts, which the
            // home page's new-system check depends on.
            foreach (var f in Directory.GetFiles(Path.Combine(Root, "App_Data"), "*.log").Concat(Directory.GetFiles(Path.Combine(Root, "App_Data"), "db.sdf")))
                File.Delete(f);
            int port = FreePort();
            Url = "http://127.0.0.1:" + port;
            var psi = new ProcessStartInfo("bash", Path.Combine(repo, "start.sh")) { UseShellExecute = false, RedirectStandardOutput = true };
            psi.EnvironmentVariables["WEBROOT"] = Root;
            psi.EnvironmentVariables["PORT"] = port.ToString();
            // Two free ports, one for HTTP and one for FastCGI, are passed to start.sh through the
            // environment, together with the web root.
            psi.EnvironmentVariables["FCGI_PORT"] = FreePort().ToString();
            _process = Process.Start(psi);
            // Up to 240 tries 500 ms apart, about two minutes. A WebException while nothing
            // listens yet, or any non-200 answer, just waits for the next try.
            for (int i = 0; i < 240; i++)
            {
                try
                {
                    if (new Browser(this).Get("/").Status == 200)
                        return;
                }
                catch (WebException)
                {
                }
                Thread.Sleep(500);
            }
            throw new Exception("the site did not start");
        }

        public Browser NewBrowser()
        {
            return new Browser(this);
        }

        /// <summary>Runs SQL on the site's database and gives what sqlite3 prints.</summary>
        public string Sql(string sql)
        {
            // Double quotes in the SQL are backslash-escaped inside the quoted argument. Output is
            // trimmed, so an UPDATE gives "" and a one-value SELECT gives just the value; columns
            // come joined by | and rows by newlines.
            return Run("sqlite3", Path.Combine(Root, "App_Data", "db.sdf") + " \"" + sql.Replace("\"", "\\\"") + "\"").Trim();
        }

        public void SetContent(string name, string value)
        {
            // Changes an existing Contents row, such as SMTPServer or URL; an UPDATE adds no row
            // if the name is absent.
            Sql("UPDATE Contents SET Content = '" + value + "' WHERE Name = '" + name + "'");
        }

        public string AppData(string file)
        {
            string path = Path.Combine(Root, "App_Data", file);
            // A missing file reads as "", so a test can check that nothing has been logged yet.
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        /// <summary>Calls a method of an .asmx service by SOAP and gives the result element.</summary>
        public XElement Soap(string service, string method, params object[] nameValues)
        {
            // The same namespace names the request element and the Result element read back.
            XNamespace ns = "http://selvirel.com/";
            var call = new XElement(ns + method);
            for (int i = 0; i < nameValues.Length; i += 2)
            {
                object v = nameValues[i + 1];
                // Booleans are lowercased because bool.ToString gives "True" and XML booleans are
                // lowercase. Byte arrays go as base64, and other values are left to XElement's own
                // conversion.
                call.Add(new XElement(ns + (string) nameValues[i], v is bool ? v.ToString().ToLower() : v is byte[] ? Convert.ToBase64String((byte[]) v) : v));
            }
            XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
            var envelope = new XElement(soap + "Envelope", new XElement(soap + "Body", call));
            var request = (HttpWebRequest) WebRequest.Create(Url + "/Webservices/" + service);
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            // SOAP 1.1 picks the method from this quoted SOAPAction header.
            request.Headers["SOAPAction"] = "\"http://selvirel.com/" + method + "\"";
            byte[] body = Encoding.UTF8.GetBytes(envelope.ToString());
            using (var s = request.GetRequestStream())
                s.Write(body, 0, body.Length);
            // A SOAP fault comes back as an HTTP error, which GetResponse throws as WebException
            // and the test sees as a failure. Single throws if the Result element is missing.
            using (var response = request.GetResponse())
                return XDocument.Load(response.GetResponseStream()).Descendants(ns + method + "Result").Single();
        }

        /// <summary>Creates an account through newuser.aspx and gives the browser signed in to it.</summary>
        public Browser NewUser(string username, string password = "secret1", string mobile = "")
        {
            var b = NewBrowser();
            // The country is 44 only when a mobile is given, else -1, as registration needs. The
            // browser keeps the session cookie from the submit.
            b.Submit("/newuser.aspx", "Button1", "txtUsername", username, "txtEmailAddress", username + "@example.com", "txtPassword", password, "txtMobile", mobile, "ddlCountry", mobile == "" ? "-1" : "44");
            return b;
        }

        /// <summary>Connects and, given an object list, syncs a server for the account as iSpy does; its LAN address is 192.168.0.5:8080.</summary>
        public void Connect(string username, string password, int port, string objectList, string computerName = "cam-pc", string ipAddress = "")
        {
            Assert.Equal("OK", Soap("iSpySecure.asmx", "Connect2", "username", username, "password", password, "port", port, "identifier", "", "tryLoopBack", false,
                "version", "6", "computerName", computerName, "bIPv4", true, "ipAddress", ipAddress, "affiliateID", 0).Value);
            // A null object list skips Sync, so the server is connected or renamed without
            // changing its objects.
            if (objectList != null)
                Assert.Equal("OK", Soap("iSpySecure.asmx", "Sync", "username", username, "password", password, "port", port, "internalIPAddress", "192.168.0.5",
                    "internalPort", 8080, "objectList", objectList, "bIPv4", true, "ipAddress", ipAddress).Value);
        }

        public static string Run(string file, string args)
        {
            var p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true });
            // All output is read before WaitForExit, so a child that fills the pipe cannot block
            // waiting for it to drain.
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output;
        }

        public static int FreePort()
        {
            // Port 0 asks the OS for a free port, which is released when the listener stops so the
            // site can bind it.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint) l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Dispose()
        {
            // SIGTERM to the bash process, up to 20 seconds to exit, then the copy is removed.
            Run("kill", "-TERM " + _process.Id);
            _process.WaitForExit(20000);
            Run("rm", "-rf " + Root);
        }
    }

    /// <summary>
    /// One HTTP answer, error statuses included. Location is null when the header is absent.
    /// </summary>
    public class Reply
    {
        public int Status;
        public string Location;
        public string Body;
    }

    /// <summary>
    /// A visitor: keeps cookies, follows no redirects, fills in Web Forms with their hidden fields.
    /// </summary>
    public class Browser
    {
        /// <summary>
        /// Sent with and updated by every request of this browser; tests add cookies such as un to
        /// it directly.
        /// </summary>
        public readonly CookieContainer Cookies = new CookieContainer();
        private readonly Site _site;

        public Browser(Site site)
        {
            _site = site;
        }

        public Reply Get(string path)
        {
            // A null body makes Send issue a GET.
            return Send(path, null, null);
        }

        public Reply Post(string path, string contentType, string body)
        {
            return Send(path, contentType, body);
        }

        /// <summary>Loads the page, sets the named fields (by control ID) and presses the button.</summary>
        public Reply Submit(string path, string button, params string[] idValues)
        {
            return SubmitPage(Get(path).Body, path, button, idValues);
        }

        /// <summary>Presses the button of a page as another visitor was given it.</summary>
        public Reply SubmitPage(string html, string path, string button, params string[] idValues)
        {
            var fields = new Dictionary<string, string>();
            // Hidden inputs, such as the page's state fields, are collected from the HTML and
            // HTML-decoded. A missing value attribute becomes "".
            foreach (Match m in Regex.Matches(html, "<input[^>]*type=\"hidden\"[^>]*>"))
                fields[Attr(m.Value, "name")] = HttpUtility.HtmlDecode(Attr(m.Value, "value") ?? "");
            for (int i = 0; i < idValues.Length; i += 2)
                fields[FullName(html, idValues[i])] = idValues[i + 1];
            // Web Forms treats the button whose name is posted as the one clicked; its value does
            // not matter.
            fields[FullName(html, button)] = "x";
            string form = string.Join("&", fields.Select(f => HttpUtility.UrlEncode(f.Key) + "=" + HttpUtility.UrlEncode(f.Value)));
            return Post(path, "application/x-www-form-urlencoded", form);
        }

        /// <summary>Calls a [ScriptMethod] of UserAdmin.asmx as the pages' scripts do, and gives its answer.</summary>
        public string Json(string method, object args)
        {
            // A non-200 reply returns the raw error body for the test to check. Otherwise
            // ASP.NET's {"d": ...} wrapper is removed and d is cast to string.
            var s = new JavaScriptSerializer();
            var reply = Post("/Webservices/UserAdmin.asmx/" + method, "application/json; charset=utf-8", s.Serialize(args));
            if (reply.Status != 200)
                return reply.Body;
            return (string) s.Deserialize<Dictionary<string, object>>(reply.Body)["d"];
        }

        private static string FullName(string html, string id)
        {
            // The optional prefix must end in $, so an ID matches the whole name or its last
            // segment, not a longer name ending in the same letters. For example,
            // name="ctl00$x$txtUsername" gives ctl00$x$txtUsername after dropping the 6 characters
            // of name=" and the closing quote. With no match the ID is used as the name.
            var m = Regex.Match(html, "name=\"([^\"]*\\$)?" + Regex.Escape(id) + "\"");
            return m.Success ? m.Value.Substring(6).TrimEnd('"') : id;
        }

        private static string Attr(string tag, string name)
        {
            // Only the first match in the tag counts, and a value with no quotes is not found.
            var m = Regex.Match(tag, name + "=\"([^\"]*)\"");
            return m.Success ? m.Groups[1].Value : null;
        }

        private Reply Send(string path, string contentType, string body)
        {
            var request = (HttpWebRequest) WebRequest.Create(_site.Url + path);
            request.CookieContainer = Cookies;
            // Redirects are not followed, so tests read the target from Reply.Location.
            request.AllowAutoRedirect = false;
            request.Timeout = 120000;
            if (body != null)
            {
                request.Method = "POST";
                request.ContentType = contentType;
                byte[] data = Encoding.UTF8.GetBytes(body);
                using (var s = request.GetRequestStream())
                    s.Write(data, 0, data.Length);
            }
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse) request.GetResponse();
            }
            catch (WebException ex)
            {
                // An HTTP error status still comes with a response and becomes a Reply. With no
                // response, as when nothing listens, the exception is rethrown, which Site's
                // start-up loop catches.
                if (ex.Response == null)
                    throw;
                response = (HttpWebResponse) ex.Response;
            }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
                return new Reply { Status = (int) response.StatusCode, Location = response.Headers["Location"], Body = reader.ReadToEnd() };
        }
    }

    /// <summary>
    /// An SMTP server on this machine that keeps what it is sent.
    /// </summary>
    public class SmtpSink : IDisposable
    {
        public readonly int Port;
        /// <summary>
        /// Each entry is the lines between DATA and the lone ".", newline-joined. Writers lock the
        /// list, and WaitFor locks it to read an entry.
        /// </summary>
        public readonly List<string> Messages = new List<string>();
        private readonly TcpListener _listener;

        public SmtpSink()
        {
            _listener = new TcpListener(IPAddress.Loopback, 0);
            _listener.Start();
            Port = ((IPEndPoint) _listener.LocalEndpoint).Port;
            // Background thread, so the accept loop never keeps the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void UseFor(Site site)
        {
            // These settings stay in the database after the sink is disposed, so each test
            // expecting mail calls UseFor with its own sink.
            site.SetContent("SMTPServer", "127.0.0.1");
            site.SetContent("SMTPPort", Port.ToString());
        }

        /// <summary>Waits up to ten seconds for the count of messages to reach n.</summary>
        public string WaitFor(int n)
        {
            // Polls 100 times, 100 ms apart. It returns the nth message, counting from 1
            // (WaitFor(2) gives the second), or null if fewer arrived in time.
            for (int i = 0; i < 100 && Messages.Count < n; i++)
                Thread.Sleep(100);
            lock (Messages)
                return Messages.Count >= n ? Messages[n - 1] : null;
        }

        /// <summary>
        /// Serves one client at a time until the listener stops, when AcceptTcpClient throws one of
        /// the two caught exceptions and the loop returns.
        /// </summary>
        private void Serve()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return;
                }
                catch (InvalidOperationException)
                {
                    return;
                }
                using (client)
                using (var stream = client.GetStream())
                {
                    var reader = new StreamReader(stream);
                    var writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\r\n" };
                    writer.WriteLine("220 sink");
                    var data = new StringBuilder();
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Lines after DATA up to a lone "." form one message. The builder is
                        // cleared after each one, so several messages on one connection stay
                        // separate.
                        if (line.StartsWith("DATA"))
                        {
                            writer.WriteLine("354 go on");
                            while ((line = reader.ReadLine()) != null && line != ".")
                                data.AppendLine(line);
                            lock (Messages)
                                Messages.Add(data.ToString());
                            data.Clear();
                            writer.WriteLine("250 OK");
                        }
                        else if (line.StartsWith("QUIT"))
                        {
                            writer.WriteLine("221 bye");
                            break;
                        }
                        else
                        {
                            // EHLO gets a single 250 line with no extensions. Any other command,
                            // such as MAIL or RCPT, is simply accepted.
                            writer.WriteLine(line.StartsWith("EHLO") ? "250 sink" : "250 OK");
                        }
                    }
                }
            }
        }

        public void Dispose()
        {
            // Stopping the listener ends the Serve loop.
            _listener.Stop();
        }
    }
}
