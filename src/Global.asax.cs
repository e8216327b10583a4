/*
 * Runs application-wide work: at start-up it makes sure an encryption key and a MailOnDisconnect
 * setting exist, applies the stored licence and checks the database file. A five-minute timer then
 * clears alert counters, marks stale connections and sends disconnect notices. On each new session
 * it logs the user in from remembered cookies, and on each request it keeps an aid query value in
 * a cookie.
 */
using System;
using System.Data.Objects;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using System.Web.Configuration;
using iSpyCentral.Properties;
using iSpyCentralDA;
using System.Timers;

namespace iSpyCentral
{
    public class Global : HttpApplication
    {
        /// <summary>
        /// Static text that the poll handler overwrites before sending disconnect notifications.
        /// </summary>
        public static string log = "";

        /// <summary>
        /// Static, so one timer serves every application instance; EnsureTimer creates it only when
        /// it is still null.
        /// </summary>
        private static Timer _pollTimer;

        private void Application_Start(object sender, EventArgs e)
        {
            EnsureTimer();

            var c = new dbEntities(Shared.ConnStr);
            var encryptKeyConfig = c.Contents.Single(p => p.Name == "EncryptKey");
            Guid check;
            // Any value that does not parse as a Guid, including an empty one, is replaced with a
            // new Guid and saved.
            if (!Guid.TryParse(encryptKeyConfig.Content1, out check))
            {
                encryptKeyConfig.Content1 = Guid.NewGuid().ToString();
                c.SaveChanges();
            }

            Shared.ApplyLicense(Shared.Content("License"));

            if (c.Contents.FirstOrDefault(p => p.Name == "MailOnDisconnect") == null)
            {
                var mod = new Content {Name = "MailOnDisconnect", Help = "Email address to send a message to if a server disconnects"};
                c.Contents.AddObject(mod);
                c.SaveChanges(SaveOptions.AcceptAllChangesAfterSave);
            }

            c.Dispose();
            // Failures from the database check are caught and ignored, so start-up still finishes.
            try
            {
                new admin.updatedb().CheckDB(Server.MapPath(@"/App_Data/db.sdf"));
            }
            catch (Exception)
            {
            }
        }
        private void EnsureTimer()
        {
            if (_pollTimer == null)
            {
                // 300000 ms is five minutes per tick.
                _pollTimer = new Timer(300000) { AutoReset = true };
                _pollTimer.Elapsed += PollTimerElapsed;
                _pollTimer.Start();
            }
        }
        /// <summary>
        /// Tick counts for the handler attached to this instance: 6 ticks give a 30-minute cycle
        /// for alert counters, and 12 ticks give a one-hour cycle for connection resets.
        /// </summary>
        private int _connectionResetCounter;
        private int _resetAlertCounter;
        private void PollTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // The timer is stopped while the work runs, so ticks cannot overlap. It is restarted
            // after the catch, so an exception does not halt polling.
            _pollTimer.Stop();
            try
            {
                _resetAlertCounter++;
                if (_resetAlertCounter >= 6)
                {
                    _resetAlertCounter = 0;
                    ResetAlertCounters();
                }

                _connectionResetCounter++;
                if (_connectionResetCounter >= 12)
                {
                    _connectionResetCounter = 0;
                    ResetConnections();
                }

                log = "Checking Disconnects<br/>";
                DAL.SendDisconnectNotifications();

            }
            catch (Exception)
            {


            }
            _pollTimer.Start();
        }

        private static void ResetConnections()
        {
            var c = new dbEntities(Shared.ConnStr);
            try
            {
                // Marks servers as disconnected when they were last seen more than an hour ago;
                // errors are swallowed.
                c.ExecuteStoreCommand("UPDATE ObjectLists SET IsConnected = 0 WHERE LastConnected<datetime('now','-1 hour')");
            }
            catch
            {
            }
            c.Dispose();
        }

        private static void ResetAlertCounters()
        {
            var c = new dbEntities(Shared.ConnStr);
            try
            {
                // Sets every user's sent-alert count back to zero.
                c.ExecuteStoreCommand("UPDATE Users Set AlertsSent = 0 WHERE AlertsSent>0");
            }
            catch (Exception)
            {
            }
            c.Dispose();
        }

        private void Application_End(object sender, EventArgs e)
        {
            //  Code that runs on application shutdown
            if (_pollTimer != null)
                _pollTimer.Stop();
        }

        private void Session_Start(object sender, EventArgs e)
        {
            // Login needs both cookies. The password cookie is decrypted with the EncryptKey
            // setting that Application_Start guarantees.
            if (Request.Cookies["un"] != null && Request.Cookies["pwd"] != null)
            {
                string un = Request.Cookies["un"].Value;
                string pwd = EncDec.DecryptData(Request.Cookies["pwd"].Value, Shared.Content("EncryptKey"));
                BusinessLogic.Login(un, pwd, Shared.RemoteIP);
            }
            EnsureTimer();
        }

        private void Session_End(object sender, EventArgs e)
        {
        }

        private void Application_PreRequestHandlerExecute(object sender, EventArgs e)
        {
            int aid;
            if (Context.Session != null && Request.QueryString["aid"] != null)
            {
                // Only integer aid values are stored; the cookie lasts 30 days.
                if (int.TryParse(Request.QueryString["aid"], out aid))
                {
                    var c = new HttpCookie("aid", aid.ToString(CultureInfo.InvariantCulture)) { Expires = Shared.CurrentDate.AddDays(30) };
                    Response.Cookies.Add(c);
                }
            }
        }
    }
}
