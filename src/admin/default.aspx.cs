/*
 * Sends every request for the admin root on to the configuration page.
 */
using System;
using System.Web;
using System.Web.UI;

namespace iSpyCentral.admin
{
    public class _default : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            Response.Redirect("config.aspx");
        }
    }
}
