/*
 * Master page for the admin section: it blocks caching, sends visitors on to user creation, login
 * or the site root according to their state, and builds the tab bar HTML with the current page's
 * tab marked selected.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using iSpyCentralDA;

namespace iSpyCentral.admin
{
    public class AdminMaster : MasterPage
    {
        public string LoginLink;
        protected HtmlHead Head1;
        protected ContentPlaceHolder HeadContent;
        protected HtmlForm form1;
        protected ScriptManager ScriptManager1;
        protected ContentPlaceHolder ContentPlaceHolder1;
        protected ContentPlaceHolder SubFooterContent;
        protected Panel pnlToolbar;

        protected void Page_Load(object sender, EventArgs e)
        {
            // An expiry in the past together with NoCache keeps browsers and proxies from reusing
            // an earlier rendering of an admin page.
            Response.Cache.SetExpires(DateTime.UtcNow.AddMinutes(-1));
            Response.Cache.SetCacheability(HttpCacheability.NoCache);
            var db = new dbEntities(Shared.ConnStr);
            // With an empty Users table no one can sign in, so the first-user setup page is
            // checked before the login check.
            if (!db.Users.Any())
            {
                Response.Redirect("../newuser.aspx" + Shared.ReturnTo(HttpContext.Current), true);
            }
            db.Dispose();
            if (SessionObject.UserId == -1)
            {
                Response.Redirect("../login.aspx" + Shared.ReturnTo(HttpContext.Current), true);
            }
            if (!Shared.UserGet(SessionObject.UserId).IsAdmin)
            {
                Response.Redirect("../");
            }
            LoginLink = "<a href=\"../default.aspx\">Home</a><a href=\"../monitor/\">Monitor</a> <a href=\"../updateaccount.aspx\">Update Details</a>";
            LoginLink += "<a href=\"../settings.aspx\">Settings</a>";
            // The Permissions tab appears only when the useoldversion content value is exactly the
            // string True.
            if (Shared.Content("useoldversion")=="True")
            {
                LoginLink += "<a href =\"access.aspx\">Permissions</a>";
            }
            LoginLink += "<a href=\"users.aspx\">Users</a><a href=\"config.aspx\">Configuration</a><a href=\"licensing.aspx\">Licensing</a><a href=\"connections.aspx\">Connections</a><a href=\"API.aspx\">API Access</a><a href=\"about.aspx\">About</a>";
            LoginLink += "<a href=\"../default.aspx?logout=1\" class=\"tabSignOut\">Sign Out</a>";

            string currentPage = HttpContext.Current.Request.FilePath;
            // The file name is the part after the last slash, for example users.aspx from
            // /admin/users.aspx; the Replace below splices a closing quote and class attribute
            // after every occurrence of it, turning href="users.aspx" into href="users.aspx"
            // class="tabSelected".
            currentPage = currentPage.Substring(currentPage.LastIndexOf("/", StringComparison.Ordinal)+1);
            LoginLink = LoginLink.Replace(currentPage, currentPage + "\" class=\"tabSelected");

        }
    
    }
}
