/*
 * Sends already-authenticated visitors on to their return address; otherwise it tries a silent
 * login from the un and pwd cookies, decrypting the password with the EncryptKey setting. The
 * return address comes first from SessionObject.RedirectOnCreate and then from the RT query value,
 * and it passes through Shared.LocalUrl with /monitor as the fallback. When no redirect fires, the
 * login page itself renders, marked uncacheable.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using iSpyCentralDA;
using iSpyCentral;

namespace iSpyCentral.monitor
{
    public partial class _login : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // RT is stored only when nothing is pending, so an earlier target is not overwritten.
            if (Request.QueryString["RT"] != null && SessionObject.RedirectOnCreate == "")
                SessionObject.RedirectOnCreate = Request.QueryString["RT"];

            if (SessionObject.LoggedIn)
            {
                string RT = SessionObject.RedirectOnCreate;
                if (RT == "")
                    RT = Request.QueryString["RT"];

                if (string.IsNullOrEmpty(RT))
                    RT = "/monitor";

                Response.Redirect(Shared.LocalUrl(RT, "/monitor"));
            }
            if (Request.Cookies["un"] != null && Request.Cookies["pwd"] != null)
            {
                string username = Request.Cookies["un"].Value;
                string password = EncDec.DecryptData(Request.Cookies["pwd"].Value, Shared.Content("EncryptKey"));
                if (BusinessLogic.Login(username, password, Extensions.RemoteIP(HttpContext.Current)))
                {
                    string RT = SessionObject.RedirectOnCreate;
                    if (RT == "")
                        RT = Request.QueryString["RT"]; //back in
                    if(RT != null)
                        Response.Redirect(Shared.LocalUrl(RT, "/monitor"));
                }
            }
            Response.Cache.SetExpires(DateTime.UtcNow.AddMinutes(-1));
            Response.Cache.SetCacheability(HttpCacheability.NoCache);
        }
    }
}
