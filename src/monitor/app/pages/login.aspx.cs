/*
 * Prefills Username from the un cookie when the browser sends one, leaving it empty otherwise.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace iSpyCentral.monitor.app.pages
{
    public partial class login : System.Web.UI.Page
    {
        public string Username = "";
        protected void Page_Load(object sender, EventArgs e)
        {
            if (Request.Cookies["un"] != null)
                Username = Request.Cookies["un"].Value;
        }
    }
}
