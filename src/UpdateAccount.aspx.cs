/*
 * Lets a signed-in user edit their username, email, password, mobile number, time zone and reset
 * option. Page_Load fills the form on the first request. Button1_Click validates the inputs, hands
 * them to Shared.UpdateUser, and turns the result into a message and colour for the markup.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using iSpyCentral.Properties;
using iSpyCentralDA;
using iSpyCentralDA.Enums;

namespace iSpyCentral
{
    public class Updateaccount : Page
    {
        protected TextBox txtUsername;
        protected TextBox txtEmailAddress;
        protected TextBox txtMobile;
        protected TextBox txtTimeZone;
        protected Button Button1;

        /// <summary>
        /// Public strings read by the page markup; Message empty means validation passed.
        /// </summary>
        public string AccountSummary = "";
        public string Message = "";
        public string MessageColor = "#ff9900";
        public string NotifyConnectChecked = "";
        public string Password = "";
        public string PasswordResetChecked = "";
        public string SmsCredits = "";
        public string SubscriptionExpires = "";
        public string Warning = "";
        public string Isdisabled = "";
        public string Subscribersonly = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            if (SessionObject.UserId == -1)
                Response.Redirect("login.aspx" + Shared.ReturnTo(HttpContext.Current), true);

            User user = Shared.UserGet(SessionObject.UserId);


            if (!Page.IsPostBack)
            {
                txtEmailAddress.Text = user.EmailAddress;
                // NOTCHANGED is shown in place of the real password until a new one is typed.
                Password = "NOTCHANGED";
                txtUsername.Text = user.Username;

                // The #.## format turns 0 into an empty string, so it is replaced with "0". For
                // example, 5.5 shows as "5.5".
                txtTimeZone.Text = string.Format("{0:#.##}", user.TimeZone);
                if (txtTimeZone.Text == "")
                {
                    txtTimeZone.Text = "0";
                }

                txtMobile.Text = user.MobileNumber ?? "";


                if (Convert.ToBoolean(user.EnableReset))
                    PasswordResetChecked = "checked=\"checked\"";
            }
        }

        /// <summary>
        /// Each failed check overwrites Message, so only the last failing check's text is shown.
        /// The update runs only when no check set a message.
        /// </summary>
        protected void Button1_Click(object sender, EventArgs e)
        {
            string emailAddress = txtEmailAddress.Text.Trim();
            // The password fields are read from the raw form post, not from server controls.
            string password = Request.Form["txtPassword"];
            string password2 = Request.Form["txtPassword2"];
            string username = txtUsername.Text.Trim();
            if (username.Length < 3)
            {
                Message = "Username too short (must be greater than 3 characters)";
            }
            // Spaces are removed, then a leading 00 or + is stripped. For example, "+44 7700 900"
            // becomes "447700900" and "0044..." becomes "44...".
            string mobileNumber = txtMobile.Text.Trim().Replace(" ", "");

            if (mobileNumber.StartsWith("00"))
                mobileNumber = mobileNumber.Substring(2);
            if (mobileNumber.StartsWith("+"))
                mobileNumber = mobileNumber.Substring(1);
            if (!IsNumeric(mobileNumber))
            {
                Message = "Invalid Mobile Number - please include your country code";
            }
            double timezone;
            // Leading and trailing '+' characters are trimmed first. If parsing fails, timezone is
            // 0, but the message is already set.
            if (!Double.TryParse(txtTimeZone.Text.Trim(new[] { '+' }), out timezone))
            {
                Message = "Please enter a valid timezone (number eg -5).";
            }
            // Accepted offsets run from -14 to 14.
            if (timezone < -14 || timezone > 14)
            {
                Message = "Please enter a valid timezone (number eg -5).";
            }
            if (!Shared.IsValidEmail(emailAddress))
            {
                Message = "Please enter a valid email address.";
            }
            if (password.Length < 5)
            {
                Message = "Please enter a password (>5chars)";
            }
            // Password is only set when both entries match, so the typed value is echoed back.
            if (password != password2)
                Message = "Passwords do not match";
            else
                Password = password;


            bool passwordReset = Request.Form["chkPasswordReset"] == "on";

            if (passwordReset)
                PasswordResetChecked = "checked=\"checked\"";


            if (Message == "")
            {
                // Only a result of OK counts as success; the other cases become the message text.
                switch (Shared.UpdateUser(SessionObject.UserId, username, password, emailAddress, mobileNumber,
                                          timezone, passwordReset))
                {
                    case AccountResult.UserExists:
                        Message = "Username already exists";
                        break;
                    case AccountResult.EmailExists:
                        Message = "Email address already exists";
                        break;
                    case AccountResult.PhoneExists:
                        Message = "Mobile number already exists";
                        break;
                    case AccountResult.OK:
                        Message = "Your details have been updated";
                        MessageColor = "#00B22D";
                        // After success the form goes back to the NOTCHANGED placeholder, and the
                        // session username and email are refreshed.
                        Password = "NOTCHANGED";
                        SessionObject.Username = username;
                        SessionObject.EmailAddress = emailAddress;
                        break;
                }
            }
        }

        /// <summary>
        /// Uses char.IsNumber on each character; an empty string passes because All over no
        /// characters is true.
        /// </summary>
        private static bool IsNumeric(string numberString)
        {
            return numberString.All(char.IsNumber);
        }
    }
}
