/*
 * Shared helpers for the site: configuration values from the Contents table, account lookup,
 * sign-in checks, creating and updating accounts, server addresses, small URL and text helpers,
 * and the licence state. Each database helper opens its own dbEntities context from ConnStr and
 * disposes it before returning, so the entities it returns outlive the context that loaded them.
 * Creating and updating an account both run the same uniqueness check before writing. The licence
 * properties hold their defaults until ApplyLicense runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using iSpyCentralDA;
using iSpyCentralDA.Enums;

namespace iSpyCentral
{
    public static class Shared
    {
        public static string ConnStr
        {
            get { return Properties.Settings.Default.dbConnectionString; }
        }

        /// <summary>
        /// The value of a configuration entry (a row of Contents), "" when there is none.
        /// </summary>
        public static string Content(string name)
        {
            // Each call opens a context and runs one query, so Mailer.Send makes one query for
            // every entry it reads.
            using (var db = new dbEntities(ConnStr))
            {
                var c = db.Contents.FirstOrDefault(p => p.Name == name);
                // A missing row and a row whose value is null both give "".
                return c == null ? "" : (c.Content1 ?? "");
            }
        }

        public static DateTime CurrentDate
        {
            get { return DateTime.UtcNow; }
        }

        /// <summary>
        /// The current raw URL goes into RT, URL-encoded; for example, /page?a=1 becomes
        /// ?RT=%2fpage%3fa%3d1.
        /// </summary>
        public static string ReturnTo(HttpContext context)
        {
            return "?RT=" + HttpUtility.UrlEncode(context.Request.RawUrl);
        }

        /// <summary>
        /// The return target when it is a path of this site, else the fallback.
        /// </summary>
        public static string LocalUrl(string url, string fallback)
        {
            return url != null && url.StartsWith("/") && !url.StartsWith("//") && !url.StartsWith("/\\") ? url : fallback;
        }

        public static string RemoteIP
        {
            get { return HttpContext.Current.RemoteIP(); }
        }

        public static bool IsMobile(HttpRequest request)
        {
            // Matches common phone platform words, ignoring case; a request without a user agent
            // is not mobile.
            return request.UserAgent != null && Regex.IsMatch(request.UserAgent, "iPhone|iPod|Android|Mobile|BlackBerry|Windows Phone", RegexOptions.IgnoreCase);
        }

        public static bool IsValidEmail(string email)
        {
            return email != null && Regex.IsMatch(email.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        public static User UserGet(int userId)
        {
            using (var db = new dbEntities(ConnStr))
            {
                return db.Users.FirstOrDefault(p => p.UserID == userId);
            }
        }

        public static User UserGet(string emailAddress)
        {
            using (var db = new dbEntities(ConnStr))
            {
                return db.Users.FirstOrDefault(p => p.EmailAddress == emailAddress);
            }
        }

        /// <summary>
        /// SHA-256 of the UTF-8 password, Base64 encoded to 44 characters. The same input always
        /// gives the same value, so CheckLogin can hash the given password and compare it with the
        /// stored one.
        /// </summary>
        public static string HashPassword(string password)
        {
            using (var sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(password)));
            }
        }

        /// <summary>
        /// The active account that the username and password belong to, or null.
        /// </summary>
        public static User CheckLogin(string username, string password)
        {
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
                return null;
            string hash = HashPassword(password);
            using (var db = new dbEntities(ConnStr))
            {
                // The given username is trimmed and then compared exactly, and the hash must
                // match; an account that matches but is inactive counts as no match.
                var u = db.Users.FirstOrDefault(p => p.Username == username.Trim() && p.Password == hash);
                return u != null && u.IsActive ? u : null;
            }
        }

        public static string LoginTest(string username, string password)
        {
            return CheckLogin(username, password) != null ? "OK" : "NOK";
        }

        /// <summary>
        /// Creates an account; the first account of the site is its administrator.
        /// </summary>
        public static AccountResult CreateUser(string username, string password, string emailAddress, string mobileNumber, string platform, out User user)
        {
            user = null;
            using (var db = new dbEntities(ConnStr))
            {
                // -1 is passed as the account to leave out, so the new details are checked against
                // all other accounts.
                var taken = Taken(db, -1, username, emailAddress, mobileNumber);
                if (taken != AccountResult.Created)
                    return taken;

                // IsAdmin is true only when the Users table is empty at this moment, which makes
                // the first account the administrator. New accounts start active, with reset
                // allowed.
                user = new User
                           {
                               UserIdent = Guid.NewGuid(),
                               Username = username,
                               Password = HashPassword(password),
                               EmailAddress = emailAddress,
                               MobileNumber = mobileNumber,
                               EnableReset = true,
                               IsActive = true,
                               IsAdmin = !db.Users.Any()
                           };
                db.Users.AddObject(user);
                db.SaveChanges();
                return AccountResult.Created;
            }
        }

        public static AccountResult UpdateUser(int userId, string username, string password, string emailAddress, string mobileNumber, double timeZone, bool enableReset)
        {
            // Passes null for both flags, so UseSSL and Newsletter keep their stored values.
            return UpdateUser(userId, username, password, emailAddress, mobileNumber, timeZone, enableReset, null, null);
        }

        public static AccountResult UpdateUser(int userId, string username, string password, string emailAddress, string mobileNumber, double timeZone, bool enableReset, bool useSsl, bool newsletter)
        {
            // Casting useSsl to bool? makes the call bind to the private overload; without the
            // cast the call would choose this same method again and recurse without end.
            return UpdateUser(userId, username, password, emailAddress, mobileNumber, timeZone, enableReset, (bool?) useSsl, newsletter);
        }

        private static AccountResult UpdateUser(int userId, string username, string password, string emailAddress, string mobileNumber, double timeZone, bool enableReset, bool? useSsl, bool? newsletter)
        {
            using (var db = new dbEntities(ConnStr))
            {
                var taken = Taken(db, userId, username, emailAddress, mobileNumber);
                if (taken != AccountResult.OK)
                    return taken;

                var u = db.Users.Single(p => p.UserID == userId);
                u.Username = username;
                // The literal "NOTCHANGED" keeps the stored hash; any other value, "" included, is
                // hashed and stored.
                if (password != "NOTCHANGED")
                    u.Password = HashPassword(password);
                u.EmailAddress = emailAddress;
                u.MobileNumber = mobileNumber;
                u.TimeZone = timeZone;
                u.EnableReset = enableReset;
                u.UseSSL = useSsl ?? u.UseSSL;
                u.Newsletter = newsletter ?? u.Newsletter;
                db.SaveChanges();
                return AccountResult.OK;
            }
        }

        private static AccountResult Taken(dbEntities db, int userId, string username, string emailAddress, string mobileNumber)
        {
            // Every test below looks only at accounts other than userId, so an account can keep
            // its own name, email and mobile number.
            var others = db.Users.Where(p => p.UserID != userId);
            // Usernames and emails are compared ignoring case, so Bob clashes with an existing
            // bob.
            if (others.Any(p => p.Username.ToLower() == username.ToLower()))
                return AccountResult.UsernameExists;
            if (others.Any(p => p.EmailAddress.ToLower() == emailAddress.ToLower()))
                return AccountResult.EmailExists;
            // Mobile numbers are compared exactly, and only when one is given, so many accounts
            // can have none.
            if (!string.IsNullOrEmpty(mobileNumber) && others.Any(p => p.MobileNumber == mobileNumber))
                return AccountResult.MobileExists;
            return AccountResult.Created;
        }

        /// <summary>
        /// The servers that have connected to the site.
        /// </summary>
        public static List<ObjectList> ObjectLists
        {
            get
            {
                using (var db = new dbEntities(ConnStr))
                {
                    return db.ObjectLists.ToList();
                }
            }
        }

        /// <summary>
        /// The address a visitor reaches the server at: its override URL when set, its LAN address when the
        /// visitor comes from the server's own public address and may use it, else its public address.
        /// </summary>
        public static string ServerURL(ObjectList objectList, bool useLan, string remoteIP, out bool isLan)
        {
            isLan = false;
            string url;
            // An override URL wins over both addresses and is used as stored, apart from the
            // trailing slash added below.
            if (!string.IsNullOrEmpty(objectList.OverrideURL))
            {
                url = objectList.OverrideURL;
            }
            else if (useLan && remoteIP == objectList.IPAddress && !string.IsNullOrEmpty(objectList.Internal_IPAddress))
            {
                isLan = true;
                url = "http://" + objectList.Internal_IPAddress + ":" + objectList.Internal_Port;
            }
            else
            {
                url = "http://" + objectList.IPAddress + ":" + objectList.Port;
            }
            // A slash is added when missing, so callers can append a path directly.
            return url.EndsWith("/") ? url : url + "/";
        }

        public static string Shorten(string text, int length)
        {
            if (text == null || text.Length <= length)
                return text;
            // The result is exactly length characters, the last three being "...": "abcdefghij"
            // with 6 gives "abc...".
            return text.Substring(0, length - 3) + "...";
        }

        public static string SwitchSsl(string url)
        {
            if (url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                return "http://" + url.Substring(8);
            return "https://" + url.Substring(url.IndexOf("://", StringComparison.Ordinal) + 3);
        }

        public static NameValueCollection DataToNVC(string data)
        {
            var nvc = new NameValueCollection();
            // Parses a query string such as a=1&b=2 into a plain NameValueCollection; null data
            // gives an empty one.
            nvc.Add(HttpUtility.ParseQueryString(data ?? ""));
            return nvc;
        }

        public static string NVCToData(NameValueCollection data)
        {
            // The reverse of DataToNVC. Each key and value is URL-encoded and the pairs are joined
            // with &; a key with several values has them comma-joined, as the indexer returns
            // them.
            return string.Join("&", data.AllKeys.Select(k => HttpUtility.UrlEncode(k) + "=" + HttpUtility.UrlEncode(data[k])));
        }

        #region licence
        private const int ProductId = 11;

        public static bool Licensed { get; private set; }
        public static bool Expired { get; private set; }
        public static int MaxServers { get; private set; }
        public static string LicenseKey { get; private set; }
        public static string LicenseDetails { get; private set; }

        /// <summary>
        /// Asks the activation service about the licence key for this machine. It answers "OK|connections",
        /// "EXPIRED" or why it refuses.
        /// </summary>
        public static void ApplyLicense(string key)
        {
            // The previous result is cleared first, so a failed check leaves the site unlicensed
            // instead of keeping an earlier success; every path below sets LicenseDetails.
            LicenseKey = key;
            Licensed = false;
            Expired = false;
            MaxServers = 0;
            string answer;
            try
            {
                using (var activation = new licensing.Activation())
                {
                    answer = activation.CheckProductLicense(key, Licensing.Value, ProductId);
                }
            }
            catch (Exception ex)
            {
                // A failed call becomes a refusal text, so the site is reported unlicensed along
                // with the exception message.
                answer = "the licence server could not be reached (" + ex.Message + ")";
            }
            var parts = (answer ?? "").Split('|');
            // "OK|5" gives Licensed with MaxServers 5; a bare "OK" lacks the count and is reported
            // as unlicensed.
            if (parts[0] == "OK" && parts.Length > 1)
            {
                Licensed = true;
                MaxServers = Convert.ToInt32(parts[1]);
                LicenseDetails = "Licensed for " + MaxServers + " connections.";
            }
            else if (parts[0] == "EXPIRED")
            {
                Expired = true;
                LicenseDetails = "The licence has expired.";
            }
            else
            {
                LicenseDetails = "This site is unlicensed: " + answer;
            }
        }
        #endregion
    }
}
