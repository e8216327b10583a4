/*
 * Lists the signed-in user's API access keys as HTML table rows for the page to render, and reads
 * the configured site URL; a visitor with no session user is sent to the login page first.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using iSpyCentralDA;

namespace iSpyCentral.admin
{
    public class API : Page
    {
        protected PlaceHolder phKeys;
        public string HTML = "";
        public string SiteURL = "";
        protected void Page_Load(object sender, EventArgs e)
        {
            if (SessionObject.UserId == -1)
            {
                Response.Redirect("../login.aspx" + Shared.ReturnTo(HttpContext.Current), true);
            }

            var keys = DAL.ApiAccesses.Where(p => p.UserID == SessionObject.UserId).ToList();
            foreach (APIAccess k in keys)
            {
                // Only the key name is HTML-encoded; the key itself appears twice through the {1}
                // placeholder, as link target and link text, and the status cell shows Disabled in
                // bold.
                HTML += String.Format("<tr><td>{0}</td><td><span class=\"apiKey\"><a href=\"/monitor/user.aspx?APIKey={1}#/page/api-access\">{1}</a></span></td><td>{2}</td></tr>",HttpUtility.HtmlEncode(k.Name), k.AccessKey, k.Active ? "Active" : "<b>Disabled</b>");
            }
            // The key section is shown only when at least one row was built.
            phKeys.Visible = (HTML!="");
            SiteURL = Shared.Content("URL");
                
        }
    }
}
