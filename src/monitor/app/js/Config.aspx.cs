/*
 * Builds the JSON configuration for the monitor's script. For a signed-in session, Page_Load fills
 * public string fields with hand-assembled JSON fragments covering account details, accesses
 * granted to and by the user, and servers that reported in during the last ten minutes. A subset
 * query value short-circuits this, writes a bare JSON array and ends the response. RenderServers
 * produces one object per recent server and is called for the user's own servers and for each
 * account that shared access with them. List fragments end in commas that are trimmed afterwards.
 */
using System;
using System.Web;
using System.Net;
using System.Web.UI;
using System.Web.WebPages;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using System.Xml.XPath;
using iSpyCentral;
using iSpyCentralDA;
using System.Linq;
using Extensions = iSpyCentral.Extensions;

namespace iSpyCentral.monitor.app.js
{
    public partial class Config : System.Web.UI.Page
    {
        /// <summary>
        /// Comma-joined JSON object lists, empty until Page_Load fills them; they stay empty for
        /// visitors who are not signed in.
        /// </summary>
        public string AccessServers = "";
        public string AccessPermissions = "";
        public string AccountDetails = "";
        public string SubscriptionOptions = "";
        public string OtherPortalLink = "";
        public string Email = "";
        public string Locked;
        public string Subscribed;
        public string Trial = "false";
        public string ConnectedServers;
        public double SubscriptionDate;
        public string URL = Shared.Content("URL");
        public string AccountType;
        public string Warning;
        public string Newsletters;
        public int SMSCredits;
        public int MAXServers;
        protected void Page_Load(object sender, EventArgs e)
        {
            Response.Cache.SetExpires(DateTime.UtcNow.AddMinutes(-1));
            Response.Cache.SetCacheability(HttpCacheability.NoCache);
            Response.ContentType = "application/json";
            Response.ContentEncoding = System.Text.Encoding.UTF8;
            // Without a session nothing is queried and every field keeps its initial value.
            if (SessionObject.LoggedIn)
            {
                using (var db = new dbEntities(Shared.ConnStr))
                {

                    Email = SessionObject.EmailAddress;
                    // bool.ToString gives True or False; lower-casing yields the JSON literals
                    // true and false.
                    Locked = SessionObject.Locked.ToString().ToLowerInvariant();
                    if (Request.QueryString["subset"] != null)
                    {

                        string Output = "";
                        switch (Request.QueryString["subset"])
                        {
                            case "accessPermissions":
                                // Every row here has FromUserID equal to the current user, so
                                // online reflects whether any of the user's own servers is marked
                                // connected, recomputed with one query per row.
                                var accesses = db.Accesses.Where(p => p.FromUserID == SessionObject.UserId);
                                foreach (var ai in accesses)
                                {
                                    Output +=
                                        string.Format(
                                            "{{\"email\":\"{0}\",\"id\":{1},\"readOnly\":{2},\"ptz\":false,\"accessMask\":\"{3}\",\"ident\":\"{4}\",\"online\":{5}}},",
                                            Extensions.JSSafe(ai.EmailAddress), ai.ID,
                                            ai.ReadOnly.ToString().ToLowerInvariant(), Extensions.JSSafe(ai.AccessMask), ai.Ident,
                                            db.ObjectLists.Where(p => p.UserID == ai.FromUserID).ToList().Any(p => p.IsConnected).ToString().ToLowerInvariant());
                                }
                                break;
                            case "reauth":
                                var servers = db.ObjectLists.Where(p => p.UserID == SessionObject.UserId).ToList();
                                // Only servers owned by the current user are searched, so an id
                                // belonging to someone else yields the Server not found object; a
                                // non-numeric id throws in Convert.ToInt32.
                                int id = Convert.ToInt32(Request.QueryString["id"]);
                                var server = servers.FirstOrDefault(p => p.ID == id);
                                if (server != null)
                                {
                                    Output += string.Format("{{\"auth\":\"{0}\"}}", server.AuthenticationCode);
                                }
                                else
                                {
                                    Output += "{\"error\":\"Server not found\"}";
                                }
                                break;
                        }
                        // Strips the trailing comma each entry carries, e.g. {a},{b}, becomes
                        // {a},{b}; an unknown subset leaves Output empty and the reply is [].
                        Output = Output.Trim(',');

                        Response.Write("[" + Output + "]");
                        // Response.End ends the request, so the full configuration below is not
                        // built for subset calls.
                        Response.End();
                        return;
                    }

                    User us = db.Users.Single(p => p.UserID == SessionObject.UserId);
                    SMSCredits = SessionObject.SmsCredits;
                    Subscribed = "true";

                    ConnectedServers = RenderServers(SessionObject.UserId);
                    AccountType = "Active";

                    // prePay is always written as false, while timeZone and id go in unquoted as
                    // JSON numbers.
                    AccountDetails = string.Format("{{\"username\":\"{0}\",\"email\":\"{1}\",\"enablePasswordReset\":{2},\"mobileNumber\":\"{3}\",\"timeZone\":{4},\"id\":{5},\"ident\":\"{6}\",\"prePay\":{7}}}", Extensions.JSSafe(us.Username), Extensions.JSSafe(us.EmailAddress), us.EnableReset.ToString().ToLowerInvariant(), Extensions.JSSafe(us.MobileNumber), us.TimeZone, us.UserID, us.UserIdent, "false");


                    //access permissionslist
                    var access = db.Accesses.Where(p => p.UserID == SessionObject.UserId || p.FromUserID == SessionObject.UserId).ToList();
                    // An AccessID other than -1 narrows the list to that one access and clears
                    // ConnectedServers, dropping the user's own servers; resetting it to -1 limits
                    // the narrowing to this request.
                    if (SessionObject.AccessID != -1)
                    {
                        ConnectedServers = "";
                        access = access.Where(p => p.ID == SessionObject.AccessID).ToList();
                        SessionObject.AccessID = -1;
                    }

                    foreach (Access ai in access)
                    {
                        // A server counts only if it is marked connected and last connected after
                        // now minus ten minutes; at 12:00, a server last seen at 11:50 or earlier
                        // is left out.
                        DateTime dtRef = Shared.CurrentDate.AddMinutes(-10);
                        var servers = Shared.ObjectLists.Where(p => p.UserID == ai.FromUserID && p.IsConnected == true && p.LastConnected > dtRef).OrderByDescending(p => p.LastConnected).ToList();
                        // servers already holds only connected rows, so enabled is simply whether
                        // the list is non-empty.
                        var enabled = servers.Any(p => p.IsConnected);
                        // Rows from another user are accesses shared with this user: they feed
                        // AccessServers and add that owner's servers tagged with the access ID.
                        // Rows the user issued feed AccessPermissions instead.
                        if (ai.FromUserID != SessionObject.UserId)
                        {
                            AccessServers += string.Format("{{\"email\":\"{0}\",\"id\":{1},\"readOnly\":{2},\"ptz\":{3},\"accessMask\":\"{4}\",\"online\":{5}}},", Extensions.JSSafe(ai.EmailAddress), ai.ID, ai.ReadOnly.ToString().ToLowerInvariant(), "false", Extensions.JSSafe(ai.AccessMask), enabled.ToString().ToLowerInvariant());

                            ConnectedServers += RenderServers(ai.FromUserID, ai);
                        }
                        else
                        {

                            AccessPermissions +=
                                string.Format(
                                    "{{\"email\":\"{0}\",\"id\":{1},\"readOnly\":{2},\"ptz\":{3},\"accessMask\":\"{4}\",\"ident\":\"{5}\",\"online\":{6}}},",
                                    Extensions.JSSafe(ai.EmailAddress), ai.ID,
                                    ai.ReadOnly.ToString().ToLowerInvariant(),
                                    "false",
                                    Extensions.JSSafe(ai.AccessMask), ai.Ident, enabled.ToString().ToLowerInvariant());
                        }
                    }
                    AccessServers = AccessServers.Trim(',');
                    AccessPermissions = AccessPermissions.Trim(',');
                    ConnectedServers = ConnectedServers.Trim(',');
                }
            }

        }
        /// <summary>
        /// Returns the text after the first '(' with brackets trimmed from both ends, e.g. Cam
        /// (Garage) gives Garage. When '(' is absent or is the first character, the input comes
        /// back unchanged, and a null desc throws.
        /// </summary>
        private string DisplayName(string desc)
        {
            int i = desc.IndexOf("(", StringComparison.Ordinal);
            return (i > 0 ? desc.Substring(i + 1).Trim(')') : desc);
        }

        /// <summary>
        /// Reads from Shared.ObjectLists rather than the database context, with the same
        /// connected-in-the-last-ten-minutes filter and newest first. accessId is -1 for the user's
        /// own servers and the shared access's ID otherwise.
        /// </summary>
        private string RenderServers(int userID, Access access = null)
        {
            string servers = "";

            var ol = Shared.ObjectLists.Where(p => p.UserID == userID && p.IsConnected == true && p.LastConnected > Shared.CurrentDate.AddMinutes(-10)).OrderByDescending(p => p.LastConnected).ToList();



            int accessId = -1;
            if (access != null)
                accessId = access.ID;
            foreach (iSpyCentralDA.ObjectList server in ol)
            {
                // A blank OverrideURL stays empty; any other value gains a trailing slash, e.g.
                // host:8080 becomes host:8080/.
                string url = (server.OverrideURL ?? "").Trim();
                if (url != "" && !url.EndsWith("/"))
                    url += "/";
                // ssl reflects whether this request is HTTPS, not a server setting; several fields
                // are fixed literals, and each object ends with a comma for the caller to trim.
                servers +=
                    string.Format(
                        "{{\"name\":\"{0}\",\"wanPort\":{1},\"lanPort\":{2},\"overrideURL\":\"{3}\",\"version\":\"0\",\"ssl\":{4},\"connected\":{5},\"loopback\":{6},\"auth\":\"{7}\",\"serverIP\":\"{8}\",\"localIP\":\"{9}\",\"useLANIP\":true,\"clientIP\":\"{10}\",\"connectionFailed\":false,\"iSpyAccessID\":{11},\"subscribed\":true,\"platform\":\"{12}\",\"latestVersion\":\"0\",\"updateAvailable\":false,\"notify\":false,\"hasExtendedAPI\":{13},\"include\":{14},\"ServerID\":{15}}},",
                        Extensions.JSSafe(server.ComputerName), server.Port, server.Internal_Port, Extensions.JSSafe(url),
                        Request.IsSecureConnection.ToString().ToLowerInvariant(),
                        server.IsConnected.ToString().ToLowerInvariant(), server.Loopback.ToString().ToLowerInvariant(),
                        server.AuthenticationCode, Extensions.JSSafe(server.IPAddress), Extensions.JSSafe(server.Internal_IPAddress),
                        Extensions.RemoteIP(HttpContext.Current), accessId.ToString(System.Globalization.CultureInfo.InvariantCulture),
                        "iSpy", "true", "true",
                        server.ID.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }

            return servers;

        }

    }
}
