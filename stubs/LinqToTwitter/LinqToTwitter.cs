// Stand-in for LinqToTwitter (Twitter's OAuth sign-in and posting), which is not served here and whose
// service cannot be reached: the members that account.aspx.cs and DAL call. Sign-in approves at once, coming
// back to the callback address with a token; what would be posted is appended to the file that the appSetting
// "TwitterLog" names (relative to the site's folder).
using System;
using System.Configuration;
using System.IO;
using System.Web;

namespace LinqToTwitter
{
    public class InMemoryCredentials
    {
        public string ConsumerKey { get; set; }
        public string ConsumerSecret { get; set; }
        public string OAuthToken { get; set; }
        public string AccessToken { get; set; }
    }

    public class WebAuthorizer
    {
        public InMemoryCredentials Credentials { get; set; }
        public Action<string> PerformRedirect { get; set; }
        public ulong UserId { get; private set; }

        public void BeginAuthorization(Uri callback)
        {
            string url = callback.ToString();
            PerformRedirect(url + (url.Contains("?") ? "&" : "?") + "oauth_token=" + Guid.NewGuid().ToString("N"));
        }

        public void CompleteAuthorization(Uri callback)
        {
            string token = HttpUtility.ParseQueryString(callback.Query)["oauth_token"];
            Credentials.OAuthToken = token;
            Credentials.AccessToken = Guid.NewGuid().ToString("N");
            UserId = (uint) token.GetHashCode();
        }
    }

    public class TwitterContext
    {
        private readonly WebAuthorizer _authorizer;

        public TwitterContext(WebAuthorizer authorizer)
        {
            _authorizer = authorizer;
        }

        public void NewDirectMessage(string userId, string text)
        {
            Record("direct message to " + userId + ": " + text);
        }

        public void UpdateStatus(string status)
        {
            Record("status: " + status);
        }

        private void Record(string what)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["TwitterLog"]);
            File.AppendAllText(path, DateTime.UtcNow.ToString("u") + " " + _authorizer.Credentials.OAuthToken + " " + what + Environment.NewLine);
        }
    }
}
