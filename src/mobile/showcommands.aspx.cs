/*
 * Mobile page that prepares one connected server for remote commands, handing its address and
 * authentication code to client script through Jsinit. Page_Load resolves the user's own or a
 * shared account, gathers servers seen in the last ten minutes and picks the one on the requested
 * port. FormatOverview sets ServerAddress and Jsinit from that server. Port echoes the query value
 * for the markup.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using iSpyCentral;
using iSpyCentralDA;

namespace iSpyCentral.mobile
{
    public partial class showcommands : Page
    {
        public string ServerAddress = "";
        public string Jsinit = "";
        public string backlink = "remotecommands.aspx";
        public int Port;
        public int AccessID;
        private bool _isAccess;
        protected HtmlForm form1;
        protected PlaceHolder pnlNewConnection;
        protected controls.NotConnected NotConnected1;
        protected PlaceHolder pnlConnected;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (SessionObject.UserId == -1) Response.Redirect("default.aspx" + Shared.ReturnTo(HttpContext.Current), true);

            using (var db = new dbEntities(Shared.ConnStr))
            {
                var userid = SessionObject.UserId;
                if (Request.QueryString["AccessID"] != null)
                {
                    AccessID = Convert.ToInt32(Request.QueryString["AccessID"]);
                    // The Access row must belong to the current user; otherwise the user's own
                    // servers are used.
                    var a = db.Accesses.SingleOrDefault(p => p.ID == AccessID && p.UserID == SessionObject.UserId);
                    if (a != null)
                    {
                        userid = a.FromUserID;
                    }

                    // Back goes to the server list, keeping the access grant.
                    backlink = "remotecommands.aspx?AccessID=" + AccessID;
                }

                User u = Shared.UserGet(userid);
                if (u.UserID == SessionObject.UserId)
                {
                    SessionObject.AlertsSent = u.AlertsSent;
                    SessionObject.SmsCredits = u.SMSCredits;
                }

                var servers = Shared.ObjectLists.Where(p => (p.UserID == u.UserID) && p.IsConnected &&
                                                      p.LastConnected > Shared.CurrentDate.AddMinutes(-10)).OrderByDescending(p => p.ID).
                    ToList();

                if (servers.Count == 0)
                {
                    pnlNewConnection.Visible = true;
                    pnlConnected.Visible = false;
                    db.Dispose();
                    return;
                }
                pnlNewConnection.Visible = false;
                pnlConnected.Visible = true;

                var bLanip = true;
                if (Request.Cookies["uselanip"] != null)
                {
                    if (Request.Cookies["uselanip"].Value.ToLower() == "false") bLanip = false;
                }
                // If no live server has the requested port, the newest live server (highest ID) is
                // used instead. A missing port converts to 0.
                FormatOverview(servers.FirstOrDefault(p => p.Port == Convert.ToInt32(Request.QueryString["port"])) ?? servers.First(), bLanip);

                // The label replaces ServerAddress for display only; Jsinit already holds the
                // chosen server's URL.
                if (servers.Count > 1)
                    ServerAddress = "Multiple Servers";
                // Port keeps the query value even when a different server was chosen above.
                Port = Convert.ToInt32(Request.QueryString["port"]);
            }
        }

        private void FormatOverview(ObjectList iol, Boolean bLanip)
        {
            Boolean bLan;
            ServerAddress = Shared.ServerURL(iol, bLanip, Shared.RemoteIP, out bLan);

            // Emits SERVERADDRESS and AUTH as JavaScript string variables.
            Jsinit += "var SERVERADDRESS=\"" + ServerAddress + "\";var AUTH=\"" + iol.AuthenticationCode + "\";";

        }
    }
}
