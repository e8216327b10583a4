/*
 * Serves the about page to signed-in users only; a visitor whose session user id is -1 is
 * redirected to login with a return address.
 */
using System;
using System.Web;
using System.Web.UI;
using iSpyCentralDA;

namespace iSpyCentral.admin
{
    public class About : Page
    {

        protected void Page_Load(object sender, EventArgs e)
        {
            if (SessionObject.UserId == -1)
            {
                Response.Redirect("../login.aspx" + Shared.ReturnTo(HttpContext.Current), true);
            }
        }
    }
}
