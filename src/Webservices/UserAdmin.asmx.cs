/*
 * Exposes script-callable web methods for account, sharing and API-key management. Each returns a
 * status string, usually "OK" or a "v."-prefixed message key, instead of throwing on validation
 * failures. Login and registration go through BusinessLogic.Login and Shared.CreateUser. Most
 * other methods first require SessionObject.LoggedIn and act only on SessionObject.UserId.
 * Registration needs an encrypted tick value, made with the same EncryptKey that Encrypt uses, as
 * a timing check. Server and permission changes go through dbEntities contexts or the DAL helpers,
 * and sharing invites are mailed on the thread pool after the permission rows are saved.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.Script.Services;
using System.Web.Security;
using System.Web.Services;
using System.Collections.Specialized;
using System.Threading;
using iSpyCentralDA;
using Enums = iSpyCentralDA.Enums;

namespace iSpyCentral.Webservices
{
    /// <summary>
    /// ScriptService lets client script call the methods below, and WebMethod(true) on each enables
    /// session state, which SessionObject reads.
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    [ScriptService]
    public class UserAdmin : System.Web.Services.WebService
    {
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public string Login2(string username, string password)
        {
            // Lengths are checked after trimming, so "  ab " counts as 2 characters and is
            // rejected.
            if (username.Trim().Length < 3)
                return "v.UsernameShort";

            if (password.Trim().Length < 3)
                return "v.PasswordShort";

            // This method answers with plain "OK" or "NOK" rather than message keys, and passes
            // the caller's remote IP to BusinessLogic.Login.
            if (BusinessLogic.Login(username, password, HttpContext.Current.RemoteIP()))
                return "OK";

            return "NOK";

        }

        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public string Encrypt(string toEncrypt)
        {
            // The encrypted text is URL-encoded so it can travel in a query string or form field.
            return HttpUtility.UrlEncode(EncDec.EncryptData(toEncrypt, Shared.Content("EncryptKey")));

        }

        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public string Register(string username, string password, string passwordConfirm, string email,
            string phoneNumber, string countryCode, string test)
        {
            // test must decrypt with the shared EncryptKey to a tick count; text that does not
            // decrypt to a number makes Convert.ToInt64 throw.
            var ticks = Convert.ToInt64(EncDec.DecryptData(test, Shared.Content("EncryptKey")));
            DateTime dtLoaded = new DateTime(ticks);
            var secs = ((DateTime.UtcNow - dtLoaded).TotalSeconds);
            // The encrypted time must lie between 6 and 6000 seconds before UtcNow, so a form sent
            // in under 6 seconds or after 100 minutes is refused.
            if (secs < 6 || secs > 6000)
                return "v.AntiSpamFailed";

            var ph = phoneNumber.Trim();
            // International prefixes are refused: the number must be in national form, and the
            // selected country code is prepended below.
            if (ph.StartsWith("00") || ph.StartsWith("+") || ph.StartsWith("011"))
            {
                return "v.EnterMobile";
            }


            // Formatting characters are removed, so "(020) 123-4567" becomes "0201234567".
            ph = ph.Replace(" ", "").Replace("(", "").Replace(")", "").Replace("-", "");

            if (ph != "")
            {
                // "-1" counts as no country chosen, and this check applies only when a phone
                // number was given.
                if (countryCode == "-1")
                {
                    return "v.SelectCountry";
                }
                // Leading zeros are stripped before the prefix is added, so "0201234567" with
                // country code "44" becomes "44201234567".
                while (ph.Length > 0 && ph.Substring(0, 1) == "0")
                {
                    ph = ph.Substring(1);
                }
                ph = countryCode + ph;
            }
            // An empty phone number is allowed and skips the digit check.
            if (ph != "" && !IsNumeric(ph))
                return "v.InvalidMobile";

            if (!Shared.IsValidEmail(email))
                return "v.InvalidEmail";

            // Unlike Login2, these lengths are measured without trimming.
            if (username.Length < 3)
                return "v.UsernameShort";

            if (password.Length < 3)
                return "v.PasswordShort";

            if (password != passwordConfirm)
                return "v.PasswordMatch";

            User u;
            // On Added the new account is signed in at once; the other results map to message
            // keys.
            switch (Shared.CreateUser(username, password, email, ph, "iSpy", out u))
            {
                case Enums.AccountResult.Added:
                    BusinessLogic.Login(username, password, HttpContext.Current.RemoteIP());
                    return "OK";
                case Enums.AccountResult.EmailExists:
                    return "v.EmailExists";
                case Enums.AccountResult.MobileExists:
                    return "v.MobileExists";
                case Enums.AccountResult.UsernameExists:
                    return "v.UsernameExists";
                default:
                    return "Unknown result code";
            }
        }

        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public string Update(string username, string password, string passwordConfirm, string email,
            string phoneNumber, string timeZone, bool enableReset, bool newsletter, bool useSSL)
        {
            // The account changed is always the one in the session, never one named by the caller.
            if (!SessionObject.LoggedIn)
                return "v.NotSignedIn";

            if (username.Length < 3)
                return "v.UsernameShort";
            // Only spaces are removed here, and a leading "00" or "+" is dropped, so "+44 20 1234"
            // becomes "4420 1234" without its space, i.e. "44201234".
            var ph = phoneNumber.Trim().Replace(" ", "");
            if (ph.StartsWith("00"))
            {
                ph = ph.Substring(2);
            }
            if (ph.StartsWith("+"))
            {
                ph = ph.Substring(1);
            }


            if (!IsNumeric(ph))
                return "v.InvalidMobile";

            // A leading or trailing "+" is removed so "+5.5" parses; the value must lie between
            // -14 and 14 hours.
            timeZone = timeZone.Trim(new[] { '+' });
            double tz;
            if (!double.TryParse(timeZone, out tz))
                return "v.InvalidTimezone";

            if (tz < -14 || tz > 14)
                return "v.InvalidTimezone";

            if (!Shared.IsValidEmail(email))
                return "v.InvalidEmail";

            // Update needs at least 5 characters, stricter than the 3 Register accepts.
            if (password.Length < 5)
                return "v.PasswordShort";
            if (password != passwordConfirm)
                return "v.PasswordMatch";

            // Added is the success result here too, and it refreshes the session email and
            // username, which SendAccessInvite later reads.
            switch (Shared.UpdateUser(SessionObject.UserId, username, password, email, ph, tz, enableReset, useSSL, newsletter))
            {
                case Enums.AccountResult.Added:
                    SessionObject.EmailAddress = email;
                    SessionObject.Username = username;
                    return "OK";
                case Enums.AccountResult.EmailExists:
                    return "v.EmailExists";
                case Enums.AccountResult.MobileExists:
                    return "v.MobileExists";
                case Enums.AccountResult.UsernameExists:
                    return "v.UsernameExists";
                default:
                    return "OK";
            }
        }

        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public string Recover(string email)
        {
            if (!Shared.IsValidEmail(email))
                return "v.InvalidEmail";

            // The account is found by email; suspended accounts and accounts with resets turned
            // off get their own message keys.
            var user = Shared.UserGet(email);
            if (user == null)
                return "v.NotFound";

            if (!user.IsActive)
                return "v.Suspended";

            if (!user.EnableReset)
                return "v.PasswordResetDisabled";


            // REQUESTIDENT holds the user ident and the current tick count joined by "|",
            // encrypted and URL-encoded, for the forgottenpassword template.
            var nvc = new NameValueCollection
            {
                {
                    "REQUESTIDENT", HttpContext.Current.Server.UrlEncode(
                        EncDec.EncryptData(user.UserIdent + "|" + Shared.CurrentDate.Ticks.ToString(CultureInfo.InvariantCulture), Shared.Content("EncryptKey")))
                    }
            };
            Mailer.SendHtmlTemplateEmail(user, "Password Reset", "forgottenpassword", false, nvc);

            return "OK";


        }

        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public string Unlock(string password)
        {
            // When the session has ended, the username falls back to the "un" cookie, so only the
            // password needs to be sent; without the cookie the caller gets v.TimedOut.
            string user = SessionObject.Username;
            if (!SessionObject.LoggedIn)
            {
                var username = HttpContext.Current.Request.Cookies["un"];
                if (username != null)
                {
                    user = username.Value;
                }
                else
                {
                    return "v.TimedOut";
                }
            }

            if (BusinessLogic.Login(user, password, HttpContext.Current.RemoteIP()))
                return "OK";

            return "v.LoginFailed";

        }
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public string DeleteServer(int iSpyAccessID)
        {
            if (!SessionObject.LoggedIn)
                return "v.NotSignedIn";

            using (var db = new dbEntities(Shared.ConnStr))
            {
                // Matching on both ID and the session user means a row owned by someone else is
                // treated as not found.
                var a = db.Accesses.FirstOrDefault(p => p.ID == iSpyAccessID && p.UserID == SessionObject.UserId);
                if (a == null)
                    return "v.CompleteFields";
                db.Accesses.DeleteObject(a);
                db.SaveChanges();
                return "OK";
            }

        }
        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public string SaveServerSettings(string auth, string overrideURL, bool useLAN, bool notify)
        {
            if (!SessionObject.LoggedIn)
                return "v.NotSignedIn";

            using (var db = new dbEntities(Shared.ConnStr))
            {
                overrideURL = overrideURL.Trim().Trim(new[] { '/' });
                // new Guid throws on a malformed auth string.
                var guid = new Guid(auth);
                // If none of this user's entries has that code, nothing changes but "OK" is still
                // returned.
                var oa = db.ObjectLists.FirstOrDefault(p => p.UserID == SessionObject.UserId && p.AuthenticationCode == guid);
                if (oa != null)
                {
                    if (!String.IsNullOrEmpty(overrideURL))
                    {
                        Uri u;
                        if (Uri.TryCreate(overrideURL, UriKind.Absolute, out u))
                        {
                            oa.OverrideURL = overrideURL;
                        }
                        else
                        {
                            return "v.URLInvalid";
                        }
                    }
                    else
                    {
                        oa.OverrideURL = overrideURL;
                    }
                }
                db.SaveChanges();
            }
            return "OK";

        }

        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public string SavePermissions(string permissions)
        {
            if (!SessionObject.LoggedIn)
                return "v.NotSignedIn";

            using (var db = new dbEntities(Shared.ConnStr))
            {
                // stored holds every share this user has granted; the pass below deletes those not
                // named in the request.
                var stored = db.Accesses.Where(p => p.FromUserID == SessionObject.UserId).ToList();

                // Each line is id|email|readOnly|notify|mask with an optional sixth field. Lines
                // with fewer than five fields or an empty email are ignored, and id -1 marks a new
                // invitation.
                var perms = permissions.Split('\n');
                var idList = new List<int>();
                var incoming = new List<Access>();
                foreach (var item in perms)
                {
                    var parts = item.Split('|');
                    if (parts.Length > 4)
                    {
                        // Convert.ToInt32 and Convert.ToBoolean throw on malformed fields, and
                        // this happens outside the try block below.
                        int id = Convert.ToInt32(parts[0]);
                        string email = parts[1];
                        if (!string.IsNullOrEmpty(email))
                        {
                            bool ro = Convert.ToBoolean(parts[2]);
                            bool notify = Convert.ToBoolean(parts[3]);
                            string mask = parts[4];
                            if (parts.Length > 5)
                            {
                                Convert.ToBoolean(parts[5]);
                            }
                            if (id == -1)
                            {
                                if (!Shared.IsValidEmail(email))
                                    return "InvalidEmail";

                                // A new address is added only once; duplicates of stored shares or
                                // of earlier lines in the same request are skipped without an
                                // error.
                                if (stored.FirstOrDefault(q => q.EmailAddress == email) == null &&
                                    incoming.FirstOrDefault(q => q.EmailAddress == email) == null)
                                {
                                    var pa = new Access { AccessMask = mask, EmailAddress = email, FromUserID = SessionObject.UserId, Ident = Guid.NewGuid(), ReadOnly = ro };
                                    db.Accesses.AddObject(pa);
                                    // New rows are saved one by one as they are read. Because
                                    // stored was loaded before them, the deletion pass never
                                    // touches them.
                                    db.SaveChanges();
                                    incoming.Add(pa);
                                }
                            }
                            else
                            {
                                // An existing id updates read-only and mask. The id goes into
                                // idList even when no stored row matches it.
                                var pa = stored.FirstOrDefault(q => q.ID == id);
                                if (pa != null)
                                {
                                    pa.ReadOnly = ro;
                                    pa.AccessMask = mask;
                                }
                                idList.Add(id);
                            }
                        }
                    }
                }
                // Any stored share whose id was missing from the request is removed, so an empty
                // request deletes every share.
                foreach (var pa in stored.Where(p => !idList.Contains(p.ID)).ToList())
                {
                    db.Accesses.DeleteObject(pa);
                }
                try
                {
                    db.SaveChanges();

                    // Invites are sent only after the final save succeeds, one for each new
                    // address.
                    foreach (var ia in incoming)
                    {
                        SendAccessInvite(ia);
                    }
                }
                catch (Exception ex)
                {
                    // A failed save returns the exception text instead of "OK".
                    return ex.Message;
                }
            }
            return "OK";

        }

        private void SendAccessInvite(Access ia)
        {
            var url = Shared.Content("URL").TrimEnd('/');
            var body = "<p style=\"font-family:Verdana;font-size:11px\">";
            body += "Hello!<br/><br/>" + SessionObject.Username + " (" + SessionObject.EmailAddress +
                  ") has invited you to share cameras at <a href=\"" + url + "\">" + url + "</a>. iSpy is open-source software that uses your cameras and microphones to detect and record movement and sound.<br/><br/>";
            body += "Please click the link below to accept this invitation and gain access to " +
                  SessionObject.Username + "'s cameras and microphones.<br/><br/>";
            body += "<a href=\"" + url + "/accept_invite.aspx?ident=" + ia.Ident + "\">" + url + "/accept_invite.aspx?ident=" + ia.Ident + "</a><br/><br/>Kind regards<br/>";
            body += "</p>";
            // The recipient and sender are copied into locals so the pool callback uses values
            // read on the request thread.
            var email = ia.EmailAddress;
            var senderEmail = SessionObject.EmailAddress;
            // Sending is queued on the thread pool, so the web method returns without waiting for
            // the mail.
            ThreadPool.QueueUserWorkItem(a =>
                                             {
                                                 string err;
                                                 Mailer.SendHtmlEmail(email, Shared.Content("Noreply"),
                                                                      Shared.Content("Noreply"),
                                                                      "Invitation to share cameras from " + senderEmail,
                                                                      body, out err);
                                             });
        }


        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public string GenerateApiKey(string appName)
        {
            // This method returns plain-text messages rather than "v." keys.
            if (!SessionObject.LoggedIn)
                return "Not signed in";
            appName = appName.Trim();
            if (appName.Length < 3)
                return "Application name is too short";
            if (appName.Length > 30)
                return "Application name is too long (30 chars max)";

            // Application names must be unique across all users, not only this one.
            if (DAL.ApiAccesses.FirstOrDefault(p => p.Name == appName) != null)
                return "Application name is taken";
            // The test is Count > 10, so a user with 10 applications can still add one, which
            // allows up to 11.
            if (DAL.ApiAccesses.Count(p => p.UserID == SessionObject.UserId) > 10)
                return "Max applications created";

            DAL.AddApiAccess(SessionObject.UserId, appName);

            return "OK";
        }

        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public string DeleteApiPermission(int id)
        {
            if (!SessionObject.LoggedIn)
                return "v.NotSignedIn";

            DAL.DeleteApiPermission(SessionObject.UserId, id);

            return "OK";
        }

        [WebMethod(true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public string AddApiPermission(int id)
        {
            if (!SessionObject.LoggedIn)
                return "v.NotSignedIn";

            DAL.AddApiPermission(SessionObject.UserId, id);

            return "OK";
        }

        private static bool IsNumeric(string numberString)
        {
            // Char.IsNumber accepts any Unicode numeric character, not only 0-9, and All returns
            // true for an empty string.
            return numberString.All(Char.IsNumber);
            
        }

    }
}
