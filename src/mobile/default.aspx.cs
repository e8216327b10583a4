/*
 * Mobile login page that handles logout, silent sign-in from saved cookies, form sign-in and
 * emailing a password-reset link. Page_Load runs first on every request and redirects any
 * signed-in session to overview.aspx, so the form renders only for anonymous users. Button1_Click
 * writes the un and pwd cookies that a later Page_Load reads back. Both use the same EncryptKey
 * content to encrypt and decrypt the password. Messages reach the markup through ErrorMessage,
 * wrapped in the alert markup.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using iSpyCentral;
using iSpyCentralDA;

namespace iSpyCentral.mobile
{
    public partial class Default : Page
    {
        /// <summary>
        /// AlertStart and AlertEnd wrap every message placed in ErrorMessage as an alert bar.
        /// </summary>
        private const string AlertStart = "<div class=\"ui-bar ui-bar-e\" data-icon=\"alert\"><h3>";
        public string LoginLink = "";
        public string ErrorMessage = "";
        protected HtmlInputText txtUsername;
        protected HtmlInputPassword txtPassword;
        protected Button Button1;
        protected TextBox txtEmailAddress;
        protected Button btnSendPassword;

        private static string AlertEnd
        {
            get { return "</h3></div>"; }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // The header link treats user ids above zero as signed in, while the redirect further
            // down tests against -1.
            LoginLink = SessionObject.UserId > 0 ? "<a href=\"settings.aspx\"><span>Account</span></a>" : "<a href=\"login.aspx\"><span>Login</span></a>";
            Response.AddHeader("P3P", "CP=\"CAO PSA OUR\"");
            // Logout blanks the pwd cookie and dates it three days back so the browser drops it.
            // It then ends the session and reloads this page. The un cookie is kept, so the
            // username stays prefilled.
            if (Request.QueryString["logout"] != null)
            {
                if (Response.Cookies["pwd"] != null)
                {
                    var cookie = Response.Cookies["pwd"];
                    if (cookie != null)
                    {
                        cookie.Expires = DateTime.Now.AddDays(-3);
                        cookie.Value = "";
                    }
                }
                SessionObject.Logout();
                Response.Redirect("default.aspx", true);
            }
            if (Request.Cookies["un"] != null && Request.Cookies["pwd"] != null)
            {
                var un = Request.Cookies["un"].Value;
                // Silent sign-in: the stored password is decrypted with the same key Button1_Click
                // used to encrypt it.
                var pwd = EncDec.DecryptData(Request.Cookies["pwd"].Value, Shared.Content("EncryptKey"));
                if (BusinessLogic.Login(un, pwd, Shared.RemoteIP))
                {
                    if (Request.QueryString["RT"] != null)
                    {
                        // With an RT return target, Shared.LocalUrl picks the destination, falling
                        // back to overview.aspx. Without one, the check below still sends a
                        // signed-in user on.
                        Response.Redirect(Shared.LocalUrl(Request.QueryString["RT"], "overview.aspx"));
                    }
                }
            }
            if (SessionObject.UserId != -1) Response.Redirect("overview.aspx", true);
            // Prefill only on the first GET, so a posted-back username is not overwritten.
            if (!Page.IsPostBack && Request.Cookies["un"] != null)
            {
                txtUsername.Value = Request.Cookies["un"].Value;
            }
        }

        protected void Button1_Click(object sender, EventArgs e)
        {
            if (BusinessLogic.Login(txtUsername.Value, txtPassword.Value, Shared.RemoteIP))
            {
                var un = new HttpCookie("un", txtUsername.Value) {Secure = false, Expires = DateTime.Now.AddDays(30)};
                Response.Cookies.Add(un);
                // The password cookie is written only when slider2 is posted as "on"; both cookies
                // last 30 days.
                if (Request.Form["slider2"] == "on")
                {
                    var pwd = new HttpCookie("pwd", EncDec.EncryptData(txtPassword.Value, Shared.Content("EncryptKey")))
                              {Secure = true, HttpOnly = true, Expires = DateTime.Now.AddDays(30)};
                    Response.Cookies.Add(pwd);
                }
                Response.Redirect("overview.aspx", true);
            }
            else
            {
                ErrorMessage = AlertStart + "Login Failed." + AlertEnd;
            }
        }

        protected void btnSendPassword_Click(object sender, EventArgs e)
        {
            var u = Shared.UserGet(txtEmailAddress.Text.Trim());
            if (u == null)
            {
                ErrorMessage = AlertStart + "User account not found." + AlertEnd;
                return;
            }
            if (!u.IsActive)
            {
                ErrorMessage = AlertStart + "Your account has been disabled by an administrator." + AlertEnd;
                return;
            }
            if (!Convert.ToBoolean(u.EnableReset))
            {
                ErrorMessage = AlertStart + "Password reset is disabled for this account (protected)." + AlertEnd;
                return;
            }
            // The token is UserIdent and the current date's ticks joined by "|" (for example
            // "abc|12345"), encrypted, then URL-encoded for the mail template.
            var values = new NameValueCollection
                       {
                           {
                               "REQUESTIDENT",
                               HttpContext.Current.Server.UrlEncode(
                                   EncDec.EncryptData(u.UserIdent + "|" + Shared.CurrentDate.Ticks.ToString(CultureInfo.InvariantCulture),
                                                      Shared.Content("EncryptKey")))
                               }
                       };
            Mailer.SendHtmlTemplateEmail(u, "Password Reset", "forgottenpassword", false, values);
            ErrorMessage = AlertStart + "Password reset link has been sent (expires in 1 hour)" + AlertEnd;
        }
    }
}
