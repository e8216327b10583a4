using System;
using System.Web;
using System.Web.UI;

using

 velleNixDA;

namespace velleNix.mobile
{
    public class simple : Page
    {


        protected void Page_Load(object sender, EventArgs e)
        {
            Response.Redirect("livegrabs.aspx",true);

        }
    }
}
