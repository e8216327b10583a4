/*
 * Shows license details to signed-in users with a link to the external licensing store that
 * carries the user's email and Licensing.Value in its query string.
 */
using System;
using System.Web;
using System.Web.UI;
using iSpyCentralDA;

namespace iSpyCentral.admin
{
    public class licensing : Page
    {
        public string license = "";
        public string link = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            if (SessionObject.UserId == -1)
            {
                Response.Redirect("../login.aspx" + Shared.ReturnTo(HttpContext.Current), true);
            }
            
            license = Shared.LicenseDetails;
            // With no license and none expired the link offers a trial; otherwise it also passes
            // the current license key and offers more connections.
            if (!Shared.Licensed && !Shared.Expired)
            {
                link = "<a href=\"https://www.license-store.example/licensing/ispycentral.aspx?em=" + SessionObject.EmailAddress + "&fp=" + Licensing.Value + "\" target=\"_blank\" class=\"jq\">Start Trial</a>";
            }
            else
            {
                link = "<a href=\"https://www.license-store.example/licensing/ispycentral.aspx?em=" + SessionObject.EmailAddress + "&fp=" + Licensing.Value + "&lk=" + Shared.LicenseKey + "\" target=\"_blank\" class=\"jq\">Add Connections</a>";
            }
        }
    }
}
