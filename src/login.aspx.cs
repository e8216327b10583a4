/*
 * Handles sign-in and password-reset requests. On load it first tries a login from the "un" and
 * "pwd" cookies, the latter decrypted with the EncryptKey setting. It then stores any RT return
 * target in the session and redirects already signed-in visitors to watch_new.aspx. A form login
 * sets a 30-day username cookie, optionally an encrypted password cookie, and redirects to the
 * stored target. The reset handler checks account state and mail settings before emailing an
 * encrypted token.
 */
using System;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using iSpyCentralDA;

namespace iSpyCentral
{
    public partial class Login : Page
    {
        public string Message = "";
        public string Message2 = "";
        public string MessageColor = "#ff9900";
        protected void Page_Load(object sender, EventArgs e)
        {
            if (Request.Cookies["un"] != null && Request.Cookies["pwd"] != null)
            {
                string un = Request.Cookies["un"].Value;
                string pwd = EncDec.DecryptData(Request.Cookies["pwd"].Value, Shared.Content("EncryptKey"));
                bool bLogin = BusinessLogic.Login(un, pwd, Shared.RemoteIP);
                // With no RT value, a successful cookie login carries on through the rest of the
                // load.
                if (bLogin && Request.QueryString["RT"] != null)
                {
                    Response.Redirect(Shared.LocalUrl(Request.QueryString["RT"], "watch_new.aspx"));
                }
            }
            Response.Cache.SetExpires(DateTime.UtcNow.AddMinutes(-1));
            Response.Cache.SetCacheability(HttpCacheability.NoCache);
            if (Request.QueryString["RT"] != null)
            {
                SessionObject.RedirectOnCreate = Request.QueryString["RT"];
            }
            // Skipped on postback so form submits still reach the click handlers.
            if (SessionObject.UserId != -1 && !Page.IsPostBack)
            {
                Response.Redirect("watch_new.aspx", true);
            }

            if (!Page.IsPostBack)
            {
                // Pre-fills the username on first load only.
                if (Request.Cookies["un"] != null)
                {
                    txtUsername.Text = Request.Cookies["un"].Value;
                }
            }
        }

        protected void Button1_Click(object sender, EventArgs e)
        {
            bool bLogin = BusinessLogic.Login(txtUsername.Text, txtPassword.Text, Shared.RemoteIP);
            if (bLogin)
            {
                var cookie = new HttpCookie("un", txtUsername.Text) {Secure = false, Expires = DateTime.Now.AddDays(30)};
                Response.Cookies.Add(cookie);
                // The password cookie is Secure and HttpOnly; the username cookie is neither. Both
                // expire in 30 days.
                if (chkRemember.Checked)
                {
                    cookie = new HttpCookie("pwd", EncDec.EncryptData(txtPassword.Text, Shared.Content("EncryptKey"))) {Secure = true, HttpOnly = true, Expires = DateTime.Now.AddDays(30)};
                    Response.Cookies.Add(cookie);
                }
                // RedirectOnCreate holds the RT value saved on load; LocalUrl is given
                // watch_new.aspx as the fallback.
                Response.Redirect(Shared.LocalUrl(SessionObject.RedirectOnCreate, "watch_new.aspx"), true);
            }
            else
            {
                Message = "Login Failed.";
            }
        }

        protected void btnSendPassword_Click(object sender, EventArgs e)
        {
            // Looks up the account by the trimmed email text; each check below returns early with
            // its own Message2 text.
            var u = Shared.UserGet(txtEmailAddress.Text.Trim());
            if (u == null)
            {
                Message2 = "User account not found.";
                return;
            }
            if (!u.IsActive)
            {
                Message2 = "Your account has been disabled by an administrator.";
                return;
            }
            if (!Convert.ToBoolean(u.EnableReset))
            {
                Message2 = "Password reset is disabled for this account (protected).";
                return;
            }
            if (Shared.Content("SMTPServer") == "not set")
            {
                Message2 = "SMTP not configured.";
                return;
            }
            // The token is the user ident and current tick count joined by "|", encrypted, then
            // URL-encoded and passed to the "forgottenpassword" template as REQUESTIDENT.
            // resetpassword.aspx splits on the same "|" and refuses tokens over an hour old.
            var values = new System.Collections.Specialized.NameValueCollection
                         {
                             {
                                 "REQUESTIDENT",
                                 HttpContext.Current.Server.UrlEncode(EncDec.EncryptData(u.UserIdent + "|" +
                                 Shared.CurrentDate.Ticks.ToString(CultureInfo.InvariantCulture), Shared.Content("EncryptKey")))
                                 }
                         };
            Mailer.SendHtmlTemplateEmail(u, "Password Reset", "forgottenpassword",false,values);
            Message2 = "A password reset link has been sent. This will expire in one hour.";
            MessageColor = "#00B22D";
        }
    }
}
