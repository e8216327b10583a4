/*
 * Builds HTML mail messages, either from parts the caller gives or from an App_Data template with
 * its placeholders filled. Both paths end in one private sender, which reads the SMTP entries from
 * configuration on every call. A failure comes back as false, with an error text where the caller
 * asks for one.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Web;
using iSpyCentralDA;

namespace iSpyCentral
{
    /// <summary>
    /// Sends mail through the SMTP server of the configuration (SMTPServer, SMTPPort, SMTPUsername, SMTPPassword, SMTPSSL).
    /// </summary>
    public static class Mailer
    {
        public static bool SendHtmlEmail(string toAddress, string fromAddress, string replyTo, string subject, string body, out string error, byte[] image = null)
        {
            MailMessage message;
            // Malformed addresses throw FormatException here and are returned as the error, so
            // they never reach Send.
            try
            {
                message = new MailMessage(fromAddress, toAddress, subject, body);
                message.ReplyToList.Add(replyTo);
            }
            catch (FormatException ex)
            {
                error = ex.Message;
                return false;
            }
            // The image is attached as image.jpg from an in-memory stream, and it is disposed with
            // the message in Send.
            if (image != null)
                message.Attachments.Add(new Attachment(new MemoryStream(image), "image.jpg", "image/jpeg"));
            return Send(message, out error);
        }

        /// <summary>
        /// Sends the template App_Data/[template].html to the account, with each [NAME] replaced by its value,
        /// [URL] by the site's address and [USERNAME] by the account's name.
        /// </summary>
        public static bool SendHtmlTemplateEmail(User user, string subject, string template, bool highPriority, NameValueCollection values)
        {
            string body = File.ReadAllText(Path.Combine(HttpRuntime.AppDomainAppPath, "App_Data", template + ".html"));
            // [URL] loses any trailing slash, so a template written as [URL]/page gets a single
            // slash. The username is HTML-encoded, while the values below go in as given.
            body = body.Replace("[URL]", Shared.Content("URL").TrimEnd('/')).Replace("[USERNAME]", HttpUtility.HtmlEncode(user.Username));
            foreach (string key in values.AllKeys)
            {
                body = body.Replace("[" + key + "]", values[key]);
            }
            var message = new MailMessage(Shared.Content("Noreply"), user.EmailAddress, subject, body);
            message.Priority = highPriority ? MailPriority.High : MailPriority.Normal;
            string error;
            return Send(message, out error);
        }

        private static bool Send(MailMessage message, out string error)
        {
            error = "";
            string server = Shared.Content("SMTPServer");
            // Both "not set" and "" mean there is no server, so no connection is tried.
            if (server == "not set" || server == "")
            {
                error = "SMTP not configured.";
                return false;
            }
            try
            {
                // The message, with its attachment streams, is disposed here whether sending
                // succeeds or throws.
                using (message)
                using (var client = new SmtpClient(server, Convert.ToInt32(Shared.Content("SMTPPort"))))
                {
                    message.IsBodyHtml = true;
                    // Credentials are set only when a username is configured; otherwise the client
                    // sends without them.
                    if (Shared.Content("SMTPUsername") != "")
                        client.Credentials = new NetworkCredential(Shared.Content("SMTPUsername"), Shared.Content("SMTPPassword"));
                    // Only the exact text "True" turns SSL on.
                    client.EnableSsl = Shared.Content("SMTPSSL") == "True";
                    client.Send(message);
                }
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }
    }
}
