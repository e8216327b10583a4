/*
 * Checks a password-reset link and, if it passes, fills the session from the account and redirects
 * to updateaccount.aspx. The requestident token is decrypted with the EncryptKey setting. It must
 * split on "|" into a user ident GUID and a tick count no more than one hour old. Missing,
 * inactive or reset-disabled accounts get a message instead.
 */
using System;
using System.Linq;
using iSpyCentralDA;

namespace iSpyCentral
{
    public partial class Resetpassword : System.Web.UI.Page
    {
        public string Message;
        protected void Page_Load(object sender, EventArgs e)
        {
            string req = Request.QueryString["requestident"];
            if(string.IsNullOrEmpty(req))
            {
                Message = "Reset failed - code not provided";
                return;
            }
            string[] parts = EncDec.DecryptData(req, Shared.Content("EncryptKey")).Split('|');
            long dt;
            Guid uident;
            // A token with no "|" or an unparsable field gets the old-link message.
            if (parts.Length == 1 || !long.TryParse(parts[1], out dt) || !Guid.TryParse(parts[0], out uident))
            {
                Message = "Reset failed - this is an old reset link. Please generate a new one.";
                return;
            }
            DateTime passDate = new DateTime(dt);
            // E.g. a token made at 10:00 is accepted until 11:00 and refused after.
            if ((Shared.CurrentDate - passDate).TotalHours > 1 )
            {
                Message = "This link has expired.";
                return;
            }
            dbEntities db = new dbEntities(Shared.ConnStr);
            var u = db.Users.SingleOrDefault(p => p.UserIdent == uident);
            db.Dispose();
            if (u == null)
            {
                Message = "Account not found.";
                return;
            }
            if (!u.IsActive)
            {
                Message = "This account has been removed.";
                return;
            }
            if (!Convert.ToBoolean(u.EnableReset))
            {
                Message = "Password reset has been disabled for this account.";
                return;
            }

            // Copies the account's counters and identity into the session; no password is asked
            // for on this path.
            SessionObject.SmsCredits = u.SMSCredits;
            SessionObject.AlertsSent = u.AlertsSent;
            SessionObject.UserId = u.UserID;
            SessionObject.EmailAddress = u.EmailAddress;
            SessionObject.Username = u.Username;

            Response.Redirect("updateaccount.aspx", true);
        }
    }
}
