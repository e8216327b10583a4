/*
 * Gatekeeper for the monitor home page that chains redirects for the old-version setting, a
 * missing login, a missing licence, a locked screen, and a mismatch between the request's HTTPS
 * state and the user's UseSSL setting. After those checks it handles a task=lock request. Each
 * redirect ends the request, so the order of the checks decides which one wins.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Linq;
using iSpyCentral;
using iSpyCentralDA;

namespace iSpyCentral.monitor
{
    public partial class _default : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (Shared.Content("useoldversion") == "True")
            {
                Response.RedirectPermanent("/watch_new.aspx");
                return;
            }
            // AccessID is reset on every visit and set only from the query, which Config.aspx then
            // reads once to narrow its output; a non-numeric value makes Convert.ToInt32 throw.
            SessionObject.AccessID = -1;
            if(Request.QueryString["AccessID"] != null)
                SessionObject.AccessID = Convert.ToInt32(Request.QueryString["AccessID"]);
            Response.Cache.SetExpires(DateTime.UtcNow.AddMinutes(-1));
            Response.Cache.SetCacheability(HttpCacheability.NoCache);
            Response.ContentEncoding = System.Text.Encoding.UTF8;
            if (!SessionObject.LoggedIn)
                Response.Redirect("/monitor/login.aspx", true);
            if (!Shared.Licensed)
                Response.Redirect("/admin/licensing.aspx", true);

            if (SessionObject.Locked) //lock screen
            {
                Response.Redirect("/monitor/user.aspx#/page/lock", true);
            }

            User u;
            using (var db = new dbEntities(Shared.ConnStr))
            {
                
                u = db.Users.Single(p => p.UserID == SessionObject.UserId);
            }

            // Redirects through Shared.SwitchSsl whenever the connection's security differs from
            // u.UseSSL; when the two agree, neither side of the OR holds and the page renders.
            if ((!Request.IsSecureConnection && u.UseSSL) || (Request.IsSecureConnection && !u.UseSSL))
            {
                Response.Redirect(Shared.SwitchSsl(Request.Url.ToString()), true);
                return;
            }


            string task = Request.QueryString["task"];
           if (task != null)
            {
                switch (task.ToLower())
                {
                    case "lock":
                        SessionObject.Locked = true;
                        Response.Redirect("/monitor/user.aspx#/page/lock", true);
                        break;
                }
            }
        }
    }
}
