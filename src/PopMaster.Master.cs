/*
 * Master page code for pop-up pages. On load it picks an Account or Login link by whether the
 * session has a user, and the markup calls TabSelect to mark the current page's tab.
 */
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace iSpyCentral
{
    public partial class PopMaster : MasterPage
    {
        public string LoginLink = "";
        protected HtmlHead Head1;
        protected ContentPlaceHolder HeadCSS;
        protected ContentPlaceHolder HeadScript;
        protected HtmlForm form1;
        protected ScriptManager ScriptManager1;
        protected ContentPlaceHolder ContentPlaceHolder1;
        protected ContentPlaceHolder SubFooterContent;
        protected Panel pnlToolbar;

        protected void Page_Load(object sender, EventArgs e)
        {
            LoginLink = SessionObject.UserId > 0
                ? "<a href=\"/account.aspx\"><span>Account</span></a>"
                : "<a href=\"/login.aspx\"><span>Login</span></a>";
        }

        public string TabSelect(string pages)
        {
            // Page.ToString() gives the compiled page type name, such as "ASP.settings_aspx".
            // Dropping the first four characters and cutting at the first underscore leaves
            // "settings", which is matched against the comma-separated list with empty entries
            // skipped.
            string pagename = Page.ToString().Substring(4);
            pagename = pagename.Substring(0, pagename.IndexOf("_", StringComparison.Ordinal));
            if (pages.Split(',').Where(p => p != "").Any(p => p == pagename))
            {
                // The leading quote closes the caller's class attribute, so the matched tab gets
                // an extra class and an id.
                return " active\" id=\"current";
            }
            return "";
        }
    }
}
