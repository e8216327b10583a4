/*
 * Builds the settings page for a signed-in user as HTML strings that the markup writes out.
 * Page_Load sets no-cache headers and fills in the SMS credits, a welcome line and a rate-limit
 * warning. It then calls RenderConnectedServers for this user's recently connected servers and URL
 * overrides. After that it appends links to other accounts that share access with this user and
 * have connected objects. Mobile requests get links into the mobile pages instead.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.UI;
using iSpyCentralDA;
using Enums = iSpyCentralDA.Enums;

namespace iSpyCentral
{
    public partial class Settings : Page
    {
        public string AccountSummary = "";
        public string ConnectedServers = "";
        public string Password = "";
        public string SmsCredits = "";
        public string SubscriptionExpires = "";
        public string Warning = "";
        public string URLOverrides = "";

        public string Watchpage = "watch_new.aspx";
        public string ConnectedPorts = "";
        private bool _isMobile;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (SessionObject.UserId == -1)
            {
                Response.Redirect("login.aspx" + Shared.ReturnTo(Context), true);
            }

            // An expiry in the past plus NoCache keeps browsers from reusing a stored copy of the
            // connection state.
            Response.Cache.SetExpires(DateTime.UtcNow.AddMinutes(-1));
            Response.Cache.SetCacheability(HttpCacheability.NoCache);

            _isMobile = Shared.IsMobile(Request);
            if (_isMobile)
            {
                Watchpage = "mobile/overview.aspx";
            }


            var dc = new dbEntities(Shared.ConnStr);
            var u = Shared.UserGet(SessionObject.UserId);

            SmsCredits = u.SMSCredits.ToString(CultureInfo.InvariantCulture);
            AccountSummary = "<p>Welcome back <b>" + HttpUtility.HtmlEncode(u.Username) + "</b></p>";

            // At or above DAL.Limit the warning links to account.aspx?task=rac, which zeroes
            // AlertsSent.
            if (u.AlertsSent >= DAL.Limit)
            {
                Warning =
                    "<p class=\"warning\">Warning, we have temporarily stopped sending email alerts as you have hit a 30 minute rate limit. <a href=\"account.aspx?task=rac\">Reset Counter</a> (this prevents your inbox being flooded, the counter is reset automatically every 30 minutes)</p>";
            }

            // Runs before the query below, so this user's own servers come first in
            // ConnectedServers and the shared accounts are appended after them.
            RenderConnectedServers(u);


            // Each Accesses row grants this user (UserID) access from another user (FromUserID).
            // The join takes the granting user's name, and the subquery counts that user's
            // connected ObjectLists rows.
            string connectServerSql = "SELECT isa.ID, isa.EmailAddress, isa.UserID, isa.FromUserID, isa.Ident, u.Username, u.EmailAddress AS Expr1,";
            connectServerSql = connectServerSql + " (SELECT COUNT(isc.ID) AS Expr1 FROM  ObjectLists AS isc WHERE (isc.UserID = isa.FromUserID) AND (isc.IsConnected = True)) AS ConnectedCount";
            connectServerSql = connectServerSql + " FROM Accesses AS isa INNER JOIN Users AS u ON u.UserID = isa.FromUserID WHERE (isa.UserID = @userId)";
            dc.Connection.Open();
            var command = dc.Connection.CreateCommand();
            command.CommandText = connectServerSql;
            var userIdParameter = command.CreateParameter();
            // The user id is bound as a parameter rather than concatenated into the SQL text.
            userIdParameter.ParameterName = "userId";
            userIdParameter.Value = SessionObject.UserId;
            command.Parameters.Add(userIdParameter);
            var reader = command.ExecuteReader(CommandBehavior.SequentialAccess);
            while (reader.Read())
            {
                int val = 0;
                try
                {
                    // A count that cannot be converted stays 0, so that row is skipped instead of
                    // failing the page.
                    val = Convert.ToInt32(reader["ConnectedCount"]);
                }
                catch
                {
                }

                if (val > 0)
                {
                    if (_isMobile == false)
                    {
                        ConnectedServers += "<a href=\"watch_new.aspx?AccessID=" + reader["ID"] + "\" class=\"jq\">" +
                                            HttpUtility.HtmlEncode(reader["Username"]) + "</a>, ";
                    }
                    else
                    {
                        ConnectedServers += "<a href=\"mobile/access.aspx?AccessID=" + reader["ID"] + "\" class=\"jq\">" +
                                            HttpUtility.HtmlEncode(reader["Username"]) + "</a>, ";
                    }
                }
            }
            ConnectedServers = ConnectedServers.Trim();
            // Empty here means neither own servers nor shared accounts produced a link.
            if (ConnectedServers == "")
            {
                ConnectedServers =
                    "<p>No servers are currently connected.</p><p>Enter your login details into the Web Settings panel in iSpy to connect.</p>";
            }
            dc.Connection.Close();

            dc.Dispose();
        }

        /// <summary>
        /// Appends a link, an override-URL table row and a port entry for each of the user's
        /// servers connected within the last 10 minutes, newest first.
        /// </summary>
        private void RenderConnectedServers(User u)
        {
            DateTime dt = Shared.CurrentDate.AddMinutes(-10);
            // The negated condition keeps rows for this user that are connected and whose
            // LastConnected is later than dt.
            foreach (var i in Shared.ObjectLists.Where(p => !(p.UserID != u.UserID || (!p.IsConnected) || p.LastConnected <= dt)).OrderByDescending(p => p.LastConnected).ToList())
            {
                if (_isMobile == false)
                    ConnectedServers += "<a href=\"watch_new.aspx\" class=\"jq\">" + HttpUtility.HtmlEncode(i.ComputerName) + "</a> ";
                else
                {
                    ConnectedServers += "<a href=\"mobile/overview.aspx\" class=\"jq\">" + HttpUtility.HtmlEncode(i.ComputerName) + "</a> ";
                }

                var or = "";
                if (!string.IsNullOrEmpty(i.OverrideURL))
                {
                    or = i.OverrideURL;
                }

                // The input id ends with the port, such as txtOverride_8080, so each override
                // field is told apart by port. An empty OverrideURL shows an empty box.
                URLOverrides += "<tr><td><b>" + HttpUtility.HtmlEncode(i.ComputerName) + " on WAN Port " + i.Port + "</b></td><td><b>:</b> <input type=\"text\" id=\"txtOverride_" + i.Port + "\" value=\"" + HttpUtility.HtmlEncode(or) + "\"/></td></tr>";
                ConnectedPorts += i.Port + ",";
            }

            // Ports are written with trailing commas, so 8080 and 8081 give "8080,8081,", which is
            // trimmed to "8080,8081".
            ConnectedPorts = ConnectedPorts.Trim(',');

            if (URLOverrides != "")
            {
                URLOverrides = "<table>" + URLOverrides + "</table>";
            }
            else
            {
                URLOverrides = "<p><strong>No servers currently connected</strong></p>";
            }
        }
    }
}
