/*
 * Sends every request for this page on to livegrabs.aspx and ends the response.
 */
using System;
using System.Web;
using System.Web.UI;

using iSpyCentralDA;

namespace iSpyCentral.mobile
{
    public class simple : Page
    {


        protected void Page_Load(object sender, EventArgs e)
        {
            Response.Redirect("livegrabs.aspx",true);

        }
    }
}
