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
            if (SessionObject.LoggedIn)
            {
                using (var db = new dbEntities(Shared.ConnStr))
                {

                    Email = SessionObject.EmailAddress;
                    Locked = SessionObject.Locked.ToString().ToLowerInvariant();
                    if (Request.QueryString["subset"] != null)
                    {

                        string Output = "";
                        switch (Request.QueryString["subset"])
                        {
                            case "accessPermissions":
                                var z2 = db.Accesses.Where(p => p.FromUserID == SessionObject.UserId);
                                foreach (var ai in z2)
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
                                var z3 = db.ObjectLists.Where(p => p.UserID == SessionObject.UserId).ToList();
                                int id = Convert.ToInt32(Request.QueryString["id"]);
                                var sr = z3.FirstOrDefault(p => p.ID == id);
                                if (sr != null)
                                {
                                    Output += string.Format("{{\"auth\":\"{0}\"}}", sr.AuthenticationCode);
                                }
                                else
                                {
                                    Output += "{\"error\":\"Server not found\"}";
                                }
                                break;
                        }
                        Output = Output.Trim(',');

                        Response.Write("[" + Output + "]");
                        Response.End();
                        return;
                    }

                    User us = db.Users.Single(p => p.UserID == SessionObject.UserId);
                    SMSCredits = SessionObject.SmsCredits;
                    Subscribed = "true";

                    ConnectedServers = RenderServers(SessionObject.UserId);
                    bool ep = us.EnableReset;
                    const string pd = "false";
                    AccountType = "Active";

                    AccountDetails = string.Format("{{\"username\":\"{0}\",\"email\":\"{1}\",\"enablePasswordReset\":{2},\"mobileNumber\":\"{3}\",\"timeZone\":{4},\"id\":{5},\"ident\":\"{6}\",\"prePay\":{7}}}", Extensions.JSSafe(us.Username), Extensions.JSSafe(us.EmailAddress), ep.ToString().ToLowerInvariant(), Extensions.JSSafe(us.MobileNumber), us.TimeZone, us.UserID, us.UserIdent, pd);


                    //access permissionslist
                    var access = db.Accesses.Where(p => p.UserID == SessionObject.UserId || p.FromUserID == SessionObject.UserId).ToList();
                    if (SessionObject.AccessID != -1)
                    {
                        ConnectedServers = "";
                        access = access.Where(p => p.ID == SessionObject.AccessID).ToList();
                        SessionObject.AccessID = -1;
                    }

                    foreach (Access ai in access)
                    {
                        DateTime ftt = Shared.CurrentDate.AddMinutes(-10);
                        var rr = Shared.ObjectLists.Where(p => p.UserID == ai.FromUserID && p.IsConnected == true && p.LastConnected > ftt).OrderByDescending(p => p.LastConnected).ToList();
                        bool ptz = false;
                        var enabled = rr.Any(p => p.IsConnected);
                        if (ai.FromUserID != SessionObject.UserId)
                        {
                            AccessServers += string.Format("{{\"email\":\"{0}\",\"id\":{1},\"readOnly\":{2},\"ptz\":{3},\"accessMask\":\"{4}\",\"online\":{5}}},", Extensions.JSSafe(ai.EmailAddress), ai.ID, ai.ReadOnly.ToString().ToLowerInvariant(), ptz.ToString().ToLowerInvariant(), Extensions.JSSafe(ai.AccessMask), enabled.ToString().ToLowerInvariant());

                            ConnectedServers += RenderServers(ai.FromUserID, ai);
                        }
                        else
                        {

                            AccessPermissions +=
                                string.Format(
                                    "{{\"email\":\"{0}\",\"id\":{1},\"readOnly\":{2},\"ptz\":{3},\"accessMask\":\"{4}\",\"ident\":\"{5}\",\"online\":{6}}},",
                                    Extensions.JSSafe(ai.EmailAddress), ai.ID,
                                    ai.ReadOnly.ToString().ToLowerInvariant(),
                                    ptz.ToString().ToLowerInvariant(),
                                    Extensions.JSSafe(ai.AccessMask), ai.Ident, enabled.ToString().ToLowerInvariant());
                        }
                    }
                    AccessServers = AccessServers.Trim(',');
                    AccessPermissions = AccessPermissions.Trim(',');
                    ConnectedServers = ConnectedServers.Trim(',');
                }
            }

        }
        private string DisplayName(string desc)
        {
            int i = desc.IndexOf("(", StringComparison.Ordinal);
            return (i > 0 ? desc.Substring(i + 1).Trim(')') : desc);
        }

        private string RenderServers(int userID, Access ia = null)
        {
            string ConnectedServers = "";

            var ol = Shared.ObjectLists.Where(p => p.UserID == userID && p.IsConnected == true && p.LastConnected > Shared.CurrentDate.AddMinutes(-10)).OrderByDescending(p => p.LastConnected).ToList();



            int iid = -1;
            if (ia != null)
                iid = ia.ID;
            foreach (iSpyCentralDA.ObjectList ObjectList in ol)
            {
                string url = (ObjectList.OverrideURL ?? "").Trim();
                if (url != "" && !url.EndsWith("/"))
                    url += "/";
                bool useLAN = true;
                string s = "iSpy";
                bool b = ObjectList.Loopback;

                string lanip = useLAN.ToString().ToLowerInvariant();

                ConnectedServers +=
                    string.Format(
                        "{{\"name\":\"{0}\",\"wanPort\":{1},\"lanPort\":{2},\"overrideURL\":\"{3}\",\"version\":\"0\",\"ssl\":{4},\"connected\":{5},\"loopback\":{6},\"auth\":\"{7}\",\"serverIP\":\"{8}\",\"localIP\":\"{9}\",\"useLANIP\":true,\"clientIP\":\"{10}\",\"connectionFailed\":false,\"iSpyAccessID\":{11},\"subscribed\":true,\"platform\":\"{12}\",\"latestVersion\":\"0\",\"updateAvailable\":false,\"notify\":false,\"hasExtendedAPI\":{13},\"include\":{14},\"ServerID\":{15}}},",
                        Extensions.JSSafe(ObjectList.ComputerName), ObjectList.Port, ObjectList.Internal_Port, Extensions.JSSafe(url),
                        Request.IsSecureConnection.ToString().ToLowerInvariant(),
                        ObjectList.IsConnected.ToString().ToLowerInvariant(), b.ToString().ToLowerInvariant(),
                        ObjectList.AuthenticationCode, Extensions.JSSafe(ObjectList.IPAddress), Extensions.JSSafe(ObjectList.Internal_IPAddress),
                        Extensions.RemoteIP(HttpContext.Current), iid.ToString(System.Globalization.CultureInfo.InvariantCulture),
                        s, lanip, lanip,
                        ObjectList.ID.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }

            return ConnectedServers;

        }

    }
}
