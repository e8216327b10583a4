/*
 * Builds the navigation bar markup as one string in the public LoginLink field on every load, for
 * the master page markup to output. Signed-in sessions (UserId above zero) get Monitor, Update
 * Details and Settings tabs, and admins also get the admin tabs. Anonymous visitors get Login and
 * New User tabs. The current page's tab is then marked selected, and Sign Out is appended last.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace iSpyCentral
{    
    public partial class MainMaster : MasterPage
    {
        public string LoginLink;

        protected void Page_Load(object sender, EventArgs e)
        {
            LoginLink = "<a href=\"default.aspx\" id=\"btnHome\">Home</a>";
            if (SessionObject.UserId > 0)
            {
                LoginLink +=
                    "<a href=\"/monitor/\" id=\"btnWatch\">Monitor</a> <a href=\"updateaccount.aspx\" id=\"btnUpdateDetails\">Update Details</a><a href=\"settings.aspx\">Settings</a>";
                if (SessionObject.IsAdmin) LoginLink += "<a href=\"admin/users.aspx\">Users</a><a href=\"admin/config.aspx\">Configuration</a><a href=\"admin/licensing.aspx\">Licensing</a><a href=\"admin/connections.aspx\">Connections</a><a href=\"admin/API.aspx\">API Access</a><a href=\"admin/about.aspx\">About</a>";
            }
            else
            {

                LoginLink += "<a href=\"login.aspx\" id=\"btnLogin\">Login</a><a href=\"newuser.aspx\" id=\"btnNewUser\">New User</a>";
            }
            var file = HttpContext.Current.Request.FilePath;
            file = file.Substring(file.LastIndexOf("/", StringComparison.Ordinal) + 1);
            // The last path segment of the request, e.g. "settings.aspx" from
            // "/app/settings.aspx", is matched inside the href text. A closing quote and a
            // tabSelected class attribute are spliced in after it, and String.Replace rewrites
            // every occurrence.
            LoginLink=LoginLink.Replace(file, file + "\" class=\"tabSelected");
            if (SessionObject.UserId > 0)
            {
                // Appending after the Replace keeps this link out of the selection rewrite, since
                // its href also contains default.aspx.
                LoginLink += "<a href=\"default.aspx?logout=1\" class=\"tabSignOut\" id=\"btnSignOut\">Sign Out</a>";
            }
        }
    }
}
