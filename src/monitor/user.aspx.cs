/*
 * Requires a session before the user page renders. A valid APIKey GUID in the query is kept in
 * session state, and RedirectOnCreate is set to return here at the api-access view, so a visitor
 * sent to the monitor login page comes back to it afterwards.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using iSpyCentral;

namespace iSpyCentral.monitor
{
    public partial class _user : Page
    {
        public string json = "";
        protected void Page_Load(object sender, EventArgs e)
        {
            Response.Cache.SetExpires(DateTime.UtcNow.AddMinutes(-1));
            Response.Cache.SetCacheability(HttpCacheability.NoCache);
            Response.ContentEncoding = System.Text.Encoding.UTF8;
            Guid g;
            if(Guid.TryParse(Request.QueryString["APIKey"],out g))
            {
                Session["APIKey"] = g;
                SessionObject.RedirectOnCreate = "/monitor/user.aspx?APIKey="+g+"#/page/api-access";
            }
            if (!SessionObject.LoggedIn)
                Response.Redirect("/monitor/login.aspx" + Shared.ReturnTo(HttpContext.Current), true);
        }
    }
}
