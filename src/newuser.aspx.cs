/*
 * Registers a new account. Page_Load keeps any RT return target in the session and sends signed-in
 * users away. Button1_Click normalizes and validates the form, calls Shared.CreateUser, then logs
 * the new user in and redirects. Validation stops at the first failure, and each failure or
 * duplicate result is reported through Message.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using iSpyCentralDA;
using iSpyCentralDA.Enums;
using Enums = iSpyCentralDA.Enums;

namespace iSpyCentral
{
    public partial class Newuser : Page
    {
        public string Special = "";
        public string Message = "";
        protected TextBox txtUsername;
        protected TextBox txtEmailAddress;
        protected TextBox txtPassword;
        protected TextBox txtMobile;
        protected HtmlSelect ddlCountry;
        protected Button Button1;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (Request.QueryString["RT"] != null)
            {
                SessionObject.RedirectOnCreate = Request.QueryString["RT"];
            }

            if (SessionObject.UserId != -1)
                Response.Redirect("watch_new.aspx", true);
        }

        protected void Button1_Click(object sender, EventArgs e)
        {
            string email = txtEmailAddress.Text.Trim();
            string username = txtUsername.Text.Trim();
            string password = txtPassword.Text.Trim();
            // Spaces, plus signs, parentheses and dashes are stripped, so "0 (12) 345-678" becomes
            // "012345678".
            string mobile = txtMobile.Text.Trim().Replace(" ", "").Replace("+","").Replace("(","").Replace(")","").Replace("-","");
            string country = ddlCountry.Value;

            if (mobile != "")
            {
                // A value of -1 is the unselected country; a mobile number is refused without one.
                if (country == "-1")
                {
                    Message = "Please select your country.";
                    return;
                }
                // Leading zeros are dropped before the selected country value is prefixed. With
                // country "44", "012345678" becomes "4412345678".
                while (mobile.Length > 0 && mobile.Substring(0, 1) == "0")
                {
                    mobile = mobile.Substring(1);
                }
                mobile = country + mobile;
            }

            if (mobile != "" && !IsNumeric(mobile))
            {
                Message = "Invalid Mobile Number";
                return;
            }

            if (!Shared.IsValidEmail(email))
            {
                Message = "Invalid Email Address";
                return;
            }
            // Lengths below 3 are rejected, so exactly 3 characters passes.
            if (username.Length < 3)
            {
                Message = "Username too short (must be greater than 3 characters)";
                return;
            }
            if (password.Length < 3)
            {
                Message = "Password too short (must be greater than 3 characters)";
                return;
            }

            User u;
            // Results not handled below leave Message empty, and the page just redisplays.
            AccountResult result = Shared.CreateUser(username, password, email, mobile, "iSpy", out u);
            switch (result)
            {
                case AccountResult.Created:
                    BusinessLogic.Login(username, password, Shared.RemoteIP);
                    if (SessionObject.IsAdmin)
                    {
                        Response.Redirect("admin/");
                        return;
                    }
                    // Non-admin users go to the RT target saved in Page_Load, with watch_new.aspx
                    // passed to Shared.LocalUrl as the fallback.
                    Response.Redirect(Shared.LocalUrl(SessionObject.RedirectOnCreate, "watch_new.aspx"), true);
                    break;
                case AccountResult.EmailExists:
                    Message = "Email address already exists";
                    break;
                case AccountResult.MobileExists:
                    Message = "Mobile number already exists";
                    break;
                case AccountResult.UsernameExists:
                    Message = "Username already exists";
                    break;
            }
        }

        private static bool IsNumeric(string numberString)
        {
            // char.IsNumber accepts any Unicode numeric character, not only 0-9. An empty string
            // would pass, but the caller only checks non-empty numbers.
            return numberString.All(char.IsNumber);
        }
    }
}
