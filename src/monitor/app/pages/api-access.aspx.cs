/*
 * Checks the API key held in the session against the stored access keys and, when it names an
 * active provider, exposes its name and id plus the signed-in user's existing token and permission
 * id for the page. Each failure sets Err and stops early.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using iSpyCentralDA;

namespace iSpyCentral.monitor.app.pages
{
    public class api_access : Page
    {
        public User U;
        public int PermissionID = 0;
        public int Apiid = 0;
        public string Err = "";
        public string Token = "";
        public string AppName = "";
        protected void Page_Load(object sender, EventArgs e)
        {
            Response.Cache.SetExpires(DateTime.UtcNow.AddMinutes(-1));
            Response.Cache.SetCacheability(HttpCacheability.NoCache);
            Response.ContentEncoding = System.Text.Encoding.UTF8;
            U = DAL.UserGet(SessionObject.UserId);
            if (Session["APIKey"]!=null && U!=null)
            {
                var ak = (Guid) Session["APIKey"];
                var api = DAL.ApiAccesses.FirstOrDefault(p => p.AccessKey == ak);
                if (api == null)
                {
                    Err = "AccessKey is invalid";
                    return;
                }
                if (!api.Active)
                {
                    Err = "Access to this provider has been disabled";
                    return;
                }
                AppName = api.Name;
                Apiid = api.Id;
                // A missing permission row is not an error: Token stays empty and PermissionID
                // stays 0.
                var permission = DAL.ApiPermissions.FirstOrDefault(p => p.UserID == SessionObject.UserId && p.APIAccessID == api.Id);
                if (permission == null)
                {
                    return;
                }
                Token = permission.Token;
                PermissionID = permission.Id;
            }
            else
            {
                // Reached when the session holds no key or no user is found for the session's id.
                Err = "Invalid link";
            }
        }
    }
}
