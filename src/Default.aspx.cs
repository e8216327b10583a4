/*
 * Handles the site's landing page: a logout query expires the stored password cookie, ends the
 * session and redirects to the root, and otherwise the new-system panel is shown only when no
 * users exist yet.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using iSpyCentral.Properties;
using iSpyCentralDA;
using System.Web;
using System.Linq;

namespace iSpyCentral
{
    public class Default : Page
    {
        protected Panel pnlNewSystem;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (Request.QueryString["logout"] != null)
            {
                if (Response.Cookies["pwd"] != null)
                {
                    HttpCookie cookie = Response.Cookies["pwd"];
                    if (cookie != null)
                    {
                        cookie.Expires = Shared.CurrentDate.AddDays(-3);
                        cookie.Value = "";
                    }
                }

                SessionObject.Logout();
                // Redirect with one argument ends the response, so the user check below does not
                // run after a logout.
                Response.Redirect("/");
            }
            var c = new dbEntities(Shared.ConnStr);
            try
            {
                pnlNewSystem.Visible = !c.Users.Any();
            }
            finally
            {
                c.Dispose();
            }
        }
    }
}
