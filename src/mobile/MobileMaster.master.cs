/*
 * Master page for the mobile site that picks a theme letter for each request: "b" by default, "a"
 * when the user agent mentions Android in any case.
 */
using System;
using System.Web.UI;
using iSpyCentral;
using System.Web.UI.WebControls;

namespace iSpyCentral.mobile
{
    public partial class MobileMaster : MasterPage
    {
        public string Theme = "b";
        protected ContentPlaceHolder head;
        protected ContentPlaceHolder ContentPlaceHolder1;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (Request.UserAgent != null)
            {
                if (Request.UserAgent.ToLower().Contains("android")) Theme = "a";
            }
        }
    }
}
