/*
 * Serves the requests that iSpy servers send to the site. These register and refresh a server's
 * connection record, test whether its port can be reached, send alerts by mail, SMS, MMS and
 * Twitter, and manage API keys and permissions. Every server-facing method first checks the
 * credentials through Shared.CheckLogin. Connection records are keyed by account and port:
 * Connect2 creates one, while PingAlive4, Sync and Disconnect only update an existing one. Mail
 * and texts are counted on the account only after they are sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using iSpyCentral;
using LinqToTwitter;
using SmsGateway;

namespace iSpyCentralDA
{
    /// <summary>
    /// What the iSpy servers ask of the site (through iSpyAPI.asmx and iSpySecure.asmx), and the API keys.
    /// </summary>
    public static class DAL
    {
        /// <summary>
        /// How many alerts an account may send before the counter is reset (every 30 minutes).
        /// </summary>
        public const int Limit = 20;

        /// <summary>
        /// Returned as the whole answer, or as the only array element, whenever the credentials are
        /// rejected.
        /// </summary>
        private const string LoginFailed = "Login Failed";

        #region connection
        public static string Connect2(string username, string password, int port, string identifier, bool tryLoopBack, string computerName, bool bIPv4, string ipAddress, bool useSsl)
        {
            var u = Shared.CheckLogin(username, password);
            if (u == null)
                return LoginFailed;

            using (var db = new dbEntities(Shared.ConnStr))
            {
                // A server record is found by account and port, so one account can register
                // several servers as long as they use different ports.
                var ol = db.ObjectLists.FirstOrDefault(p => p.UserID == u.UserID && p.Port == port);
                if (ol == null)
                {
                    // A new record holds "OK" as its object list until Sync stores the real one.
                    ol = new ObjectList { UserID = u.UserID, Port = port, ObjectList1 = "OK" };
                    db.ObjectLists.AddObject(ol);
                }
                Guid auth;
                // A valid GUID identifier is kept as the authentication code; anything else, null
                // included, gets a fresh random GUID on every connect.
                ol.AuthenticationCode = Guid.TryParse(identifier, out auth) ? auth : Guid.NewGuid();
                ol.IPAddress = PublicAddress(ipAddress);
                ol.ComputerName = computerName;
                ol.Loopback = tryLoopBack;
                ol.IsConnected = true;
                ol.LastConnected = Shared.CurrentDate;
                db.SaveChanges();
            }
            return "OK";
        }

        /// <summary>
        /// Tries to reach the server at the address it calls from and its port: "OK" or "Failed", the address, what was found.
        /// </summary>
        public static string[] TestConnection2(string username, string password, int port, string identifier, bool tryLoopback, bool bIPv4, string ipAddress, bool useSsl)
        {
            if (Shared.CheckLogin(username, password) == null)
                return new[] { LoginFailed };

            // The test dials back the address the request came from, not the ipAddress argument.
            string address = Shared.RemoteIP;
            try
            {
                using (var client = new TcpClient())
                {
                    // Waits at most 5000 ms. A refused connection faults the task, so Wait throws
                    // an AggregateException, which the catch unwraps with GetBaseException to the
                    // socket error text.
                    if (!client.ConnectAsync(address, port).Wait(5000))
                        return new[] { "Failed", address + ":" + port, "Timed out" };
                }
                return new[] { "OK", address + ":" + port, "Connected" };
            }
            catch (Exception ex)
            {
                return new[] { "Failed", address + ":" + port, ex.GetBaseException().Message };
            }
        }

        public static string[] PingAlive4(string username, string password, int port, bool ipv4, string ipexternal, string ipinternal)
        {
            var u = Shared.CheckLogin(username, password);
            if (u == null)
                return new[] { LoginFailed };

            using (var db = new dbEntities(Shared.ConnStr))
            {
                var ol = db.ObjectLists.FirstOrDefault(p => p.UserID == u.UserID && p.Port == port);
                // Unlike Connect2, a ping for an unknown account and port creates nothing; the
                // server has to connect first.
                if (ol == null)
                    return new[] { "Not connected" };
                ol.IPAddress = PublicAddress(ipexternal);
                // An empty internal address keeps the stored one, whereas Sync below overwrites it
                // even with an empty value.
                if (!string.IsNullOrEmpty(ipinternal))
                    ol.Internal_IPAddress = ipinternal;
                ol.IsConnected = true;
                ol.LastConnected = Shared.CurrentDate;
                db.SaveChanges();
                return new[] { "OK", ol.IPAddress };
            }
        }

        public static string Sync(string username, string password, int port, string internalIPAddress, int internalPort, string objectList, bool bIPv4, string ipAddress)
        {
            var u = Shared.CheckLogin(username, password);
            if (u == null)
                return LoginFailed;

            using (var db = new dbEntities(Shared.ConnStr))
            {
                var ol = db.ObjectLists.FirstOrDefault(p => p.UserID == u.UserID && p.Port == port);
                if (ol == null)
                    return "Not connected";
                // Stores the object list, internal address and port exactly as the server sends
                // them, even when they are empty.
                ol.ObjectList1 = objectList;
                ol.Internal_IPAddress = internalIPAddress;
                ol.Internal_Port = internalPort;
                ol.IPAddress = PublicAddress(ipAddress);
                ol.IsConnected = true;
                ol.LastConnected = Shared.CurrentDate;
                db.SaveChanges();
            }
            return "OK";
        }

        public static string Disconnect(string username, string password, int port)
        {
            var u = Shared.CheckLogin(username, password);
            if (u == null)
                return LoginFailed;

            using (var db = new dbEntities(Shared.ConnStr))
            {
                var ol = db.ObjectLists.FirstOrDefault(p => p.UserID == u.UserID && p.Port == port);
                if (ol != null)
                {
                    ol.IsConnected = false;
                    db.SaveChanges();
                }
            }
            return "OK";
        }

        /// <summary>
        /// Marks the servers that stopped pinging as disconnected and tells the MailOnDisconnect address.
        /// </summary>
        public static void SendDisconnectNotifications()
        {
            // A server whose last contact is more than 10 minutes old counts as gone: with the
            // time now 12:00, a server last seen at 11:49 is marked disconnected and one seen at
            // 11:51 is not.
            var dtRef = Shared.CurrentDate.AddMinutes(-10);
            string to = Shared.Content("MailOnDisconnect");
            using (var db = new dbEntities(Shared.ConnStr))
            {
                // ToList loads the matches before the loop changes them. Each server is mailed
                // about at most once, because it is no longer IsConnected afterwards.
                foreach (var ol in db.ObjectLists.Where(p => p.IsConnected && p.LastConnected < dtRef).ToList())
                {
                    ol.IsConnected = false;
                    // With an empty MailOnDisconnect entry, servers are still marked disconnected
                    // but no mail goes out; send errors are ignored.
                    if (to != "")
                    {
                        string err;
                        Mailer.SendHtmlEmail(to, Shared.Content("Noreply"), Shared.Content("Noreply"), "Server disconnected: " + ol.ComputerName,
                                             "<p>" + ol.ComputerName + " (" + ol.User.Username + ", port " + ol.Port + ") stopped connecting at " + ol.LastConnected.ToString("u") + ".</p>", out err);
                    }
                }
                // One SaveChanges after the loop stores all the flags, so an exception inside the
                // loop saves none of them.
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Prefers the address the server reports; when it sends null or "", the address the
        /// request came from is used.
        /// </summary>
        private static string PublicAddress(string given)
        {
            return string.IsNullOrEmpty(given) ? Shared.RemoteIP : given;
        }
        #endregion

        #region alerts
        /// <summary>
        /// The four public mail methods differ only in their name and in whether an image is
        /// passed; each of them goes through SendMail.
        /// </summary>
        public static string SendAlert(string username, string password, string emailAddress, string alertSubject, string alertBody)
        {
            return SendMail(username, password, emailAddress, alertSubject, alertBody, null);
        }

        public static string SendContent(string username, string password, string emailAddress, string subject, string message)
        {
            return SendMail(username, password, emailAddress, subject, message, null);
        }

        public static string SendAlertWithImage(string username, string password, string emailAddress, string alertSubject, string alertBody, byte[] imageData)
        {
            return SendMail(username, password, emailAddress, alertSubject, alertBody, imageData);
        }

        public static string SendFrameGrab(string username, string password, string emailAddress, string subject, string body, byte[] imageData)
        {
            return SendMail(username, password, emailAddress, subject, body, imageData);
        }

        private static string SendMail(string username, string password, string emailAddress, string subject, string body, byte[] image)
        {
            var u = Shared.CheckLogin(username, password);
            if (u == null)
                return LoginFailed;
            // With AlertsSent at 19, one more alert goes out and brings it to 20; after that every
            // alert is refused until AlertsSent is lowered.
            if (u.AlertsSent >= Limit)
                return "Alert limit reached: no more alerts are sent until the counter is reset";

            string err;
            // Replies go to the account's own address and the sender is the Noreply entry. A
            // failed send returns the mail error text and is not counted.
            if (!Mailer.SendHtmlEmail(emailAddress, Shared.Content("Noreply"), u.EmailAddress, subject, body, out err, image))
                return err;
            // Counting goes through a new context and the id, because u came from a context that
            // CheckLogin has already disposed.
            Count(u.UserID, 1, 0);
            return "OK";
        }

        public static string SendSMS(string username, string password, string smsNumber, string message)
        {
            return SendText(username, password, smsNumber, message, null);
        }

        public static string SendMMS(string username, string password, string smsNumber, string message, byte[] imageData)
        {
            return SendText(username, password, smsNumber, message, imageData);
        }

        private static string SendText(string username, string password, string smsNumber, string message, byte[] image)
        {
            var u = Shared.CheckLogin(username, password);
            if (u == null)
                return LoginFailed;
            // An account with zero or fewer credits is refused before the gateway is called; each
            // text the gateway answers with "OK" costs one credit.
            if (u.SMSCredits <= 0)
                return "No SMS credits left";

            string result = SmsClient.Send(smsNumber, message, image);
            if (result == "OK")
                Count(u.UserID, 0, 1);
            return result;
        }

        public static string SendTweet(string username, string password, string message)
        {
            var u = Shared.CheckLogin(username, password);
            if (u == null)
                return LoginFailed;
            // Twitter tokens live in the account's Data field as a query string; without
            // twitter_oauthtoken the account is treated as unlinked.
            var data = Shared.DataToNVC(u.Data);
            if (data["twitter_oauthtoken"] == null)
                return "Twitter is not linked to this account";

            var auth = new WebAuthorizer
                           {
                               Credentials = new InMemoryCredentials
                                                 {
                                                     ConsumerKey = Shared.Content("ConsumerKey"),
                                                     ConsumerSecret = Shared.Content("ConsumerSecret"),
                                                     OAuthToken = data["twitter_oauthtoken"],
                                                     AccessToken = data["twitter_accesstoken"]
                                                 }
                           };
            // The tweet is neither counted nor checked against Limit, and any exception from
            // Twitter passes to the caller.
            new TwitterContext(auth).UpdateStatus(message);
            return "OK";
        }

        /// <summary>
        /// Adds alerts to AlertsSent and subtracts credits from SMSCredits in one save; mail passes
        /// 1,0 and texts pass 0,1.
        /// </summary>
        private static void Count(int userId, int alerts, int credits)
        {
            using (var db = new dbEntities(Shared.ConnStr))
            {
                var u = db.Users.Single(p => p.UserID == userId);
                u.AlertsSent += alerts;
                u.SMSCredits -= credits;
                db.SaveChanges();
            }
        }
        #endregion

        #region api
        public static List<APIAccess> ApiAccesses
        {
            get
            {
                using (var db = new dbEntities(Shared.ConnStr))
                {
                    return db.APIAccesses.ToList();
                }
            }
        }

        public static List<APIPermission> ApiPermissions
        {
            get
            {
                using (var db = new dbEntities(Shared.ConnStr))
                {
                    return db.APIPermissions.ToList();
                }
            }
        }

        public static void AddApiAccess(int userId, string name)
        {
            using (var db = new dbEntities(Shared.ConnStr))
            {
                // Each application gets a random GUID as its access key and starts active.
                db.APIAccesses.AddObject(new APIAccess { UserID = userId, Name = name, AccessKey = Guid.NewGuid(), Active = true, CreatedDate = Shared.CurrentDate });
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Gives the application the account's permission, with a new token.
        /// </summary>
        public static void AddApiPermission(int userId, int apiAccessId)
        {
            using (var db = new dbEntities(Shared.ConnStr))
            {
                // An existing permission for the same account and application is left as it is, so
                // a second call keeps the first token.
                if (db.APIPermissions.Any(p => p.UserID == userId && p.APIAccessID == apiAccessId))
                    return;
                // The token is the GUID in N format: 32 hex digits without hyphens.
                db.APIPermissions.AddObject(new APIPermission { UserID = userId, APIAccessID = apiAccessId, Token = Guid.NewGuid().ToString("N"), CreatedDate = Shared.CurrentDate });
                db.SaveChanges();
            }
        }

        public static void DeleteApiPermission(int userId, int id)
        {
            using (var db = new dbEntities(Shared.ConnStr))
            {
                // Matching on both the id and the account limits the deletion to the caller's own
                // permissions; an unknown pair does nothing.
                var p = db.APIPermissions.FirstOrDefault(a => a.Id == id && a.UserID == userId);
                if (p != null)
                {
                    db.APIPermissions.DeleteObject(p);
                    db.SaveChanges();
                }
            }
        }

        public static User UserGet(int userId)
        {
            return Shared.UserGet(userId);
        }
        #endregion
    }
}
