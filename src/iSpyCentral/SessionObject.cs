/*
 * Typed properties over the ASP.NET session for the signed-in visitor. Each one reads and writes
 * its own string key through Get and Set. When there is no session or the key is absent, a read
 * returns that property's default, and LoggedIn is derived from UserId.
 */
using System.Web;

namespace iSpyCentral
{
    /// <summary>
    /// What the site keeps for one visitor, in the ASP.NET session.
    /// </summary>
    public static class SessionObject
    {
        public static int UserId
        {
            get { return Get("UserId", -1); }
            set { Set("UserId", value); }
        }

        public static bool LoggedIn
        {
            // -1 is the signed-out marker and is also what Get returns with no session or after
            // Logout.
            get { return UserId != -1; }
        }

        public static bool IsAdmin
        {
            get { return Get("IsAdmin", false); }
            set { Set("IsAdmin", value); }
        }

        public static string Username
        {
            get { return Get("Username", ""); }
            set { Set("Username", value); }
        }

        public static string EmailAddress
        {
            get { return Get("EmailAddress", ""); }
            set { Set("EmailAddress", value); }
        }

        public static string RedirectOnCreate
        {
            get { return Get("RedirectOnCreate", ""); }
            set { Set("RedirectOnCreate", value); }
        }

        public static int AlertsSent
        {
            get { return Get("AlertsSent", 0); }
            set { Set("AlertsSent", value); }
        }

        public static int SmsCredits
        {
            get { return Get("SmsCredits", 0); }
            set { Set("SmsCredits", value); }
        }

        public static bool Locked
        {
            get { return Get("Locked", false); }
            set { Set("Locked", value); }
        }

        public static int AccessID
        {
            get { return Get("AccessID", -1); }
            set { Set("AccessID", value); }
        }

        public static void Logout()
        {
            // After Clear every property reads its default, so LoggedIn turns false.
            HttpContext.Current.Session.Clear();
        }

        private static T Get<T>(string name, T defaultValue)
        {
            var session = HttpContext.Current.Session;
            if (session == null || session[name] == null)
                return defaultValue;
            // The cast unboxes, so the stored value must be of exactly type T; an int stored under
            // a key read as bool throws InvalidCastException.
            return (T) session[name];
        }

        private static void Set(string name, object value)
        {
            // Unlike Get, this needs a live session and throws when there is none.
            HttpContext.Current.Session[name] = value;
        }
    }
}
