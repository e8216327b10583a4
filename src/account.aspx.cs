/*
 * Runs account tasks passed in the task query value for a signed-in user, then redirects to the
 * watch page. The rac task zeroes the user's alert counter. The twitter-auth task runs a two-leg
 * OAuth flow with LinqToTwitter, stores the resulting tokens in the user's serialized Data
 * collection and sends a greeting direct message. Unknown tasks, or a missing user record, fall
 * through to the plain redirect at the end.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Web.UI;
using LinqToTwitter;
using iSpyCentralDA;

namespace iSpyCentral
{
    public partial class account : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // A UserId of -1 means no signed-in user; Redirect with true ends the request here.
            if (SessionObject.UserId == -1)
                Response.Redirect("login.aspx" + Shared.ReturnTo(Context), true);

            var dc = new dbEntities(Shared.ConnStr);

            if (Request.QueryString["task"] != null)
            {
                switch (Request.QueryString["task"].ToLower())
                {
                    // The rate-limit warning on the settings page links here once AlertsSent
                    // reaches DAL.Limit.
                    case "rac":
                        //reset alert counter
                        var u =
                            dc.Users.Single(p => p.UserID == SessionObject.UserId);
                        u.AlertsSent = 0;
                        dc.SaveChanges();
                        dc.Dispose();
                        Response.Redirect(
                           "/watch_new.aspx?msg=alert_counter_reset", true);
                        break;
                    case "twitter-auth":
                        var auth =
                        new WebAuthorizer
                        {
                            Credentials = new InMemoryCredentials
                            {
                                ConsumerKey = Shared.Content("ConsumerKey"),
                                ConsumerSecret = Shared.Content("ConsumerSecret")
                            },
                            PerformRedirect = authUrl => Response.Redirect(authUrl)
                        };
                        // First leg: with no oauth_token in the query, BeginAuthorization sends
                        // the browser to the provider through PerformRedirect. The provider calls
                        // this same URL back with the token, which takes the second leg below.
                        if (Request.QueryString["oauth_token"] == null)
                        {
                            dc.Dispose();
                            auth.BeginAuthorization(Request.Url);
                            return;
                        }
                        auth.CompleteAuthorization(Request.Url);
                        var user =
                            dc.Users.SingleOrDefault(p => p.UserID == SessionObject.UserId);
                        if (user != null)
                        {
                            // The tokens are merged into the existing name/value set, so other
                            // stored keys survive when it is serialized back.
                            var data = Shared.DataToNVC(user.Data);
                            AddOrEdit(ref data, "twitter_accesstoken", auth.Credentials.AccessToken);
                            AddOrEdit(ref data, "twitter_oauthtoken", auth.Credentials.OAuthToken);
                            AddOrEdit(ref data, "twitter_userid", auth.UserId.ToString(CultureInfo.InvariantCulture));
                            user.Data = Shared.NVCToData(data);
                            dc.SaveChanges();
                            dc.Dispose();
                            var twitterCtx = new TwitterContext(auth);
                            twitterCtx.NewDirectMessage(data["twitter_userid"], Shared.Content("TwitterGreeting"));
                            Response.Redirect(
                                           "/watch_new.aspx?msg=twitter_completed", true);
                        }
                        break;
                }
            }

            dc.Dispose();
            Response.Redirect("/watch_new.aspx", true);
        }

        /// <summary>
        /// A missing key reads as null, so Add is used only for new names. Existing names are
        /// overwritten rather than getting a second value appended.
        /// </summary>
        private static void AddOrEdit(ref NameValueCollection nv, string name, string value)
        {
            if (nv[name] == null)
                nv.Add(name,value);
            else
                nv[name] = value;
        }
    }
}
