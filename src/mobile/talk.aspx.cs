/*
 * Prepares the talk page for one object on one of an account's servers. The account is the user's
 * own, or the granting user of a matching AccessID. Among that account's servers connected within
 * ten minutes, it picks the one on the requested port. FormatOverview writes that server's URL and
 * auth code into Jsinit and looks up the requested object's name. Page_Load then adds the object
 * identifiers and a back link to detail.aspx.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;

using System.Web.UI.WebControls;
using iSpyCentralDA;
using iSpyCentral.mobile.controls;

namespace iSpyCentral.mobile
{
    public class talk : Page
    {
        public int Port;
        public int AccessID;
        protected PlaceHolder pnlNewConnection;
        protected NotConnected NotConnected1;
        protected PlaceHolder pnlConnected;
        public string ServerAddress = "";
        public string Jsinit = "";
        public string backlink = "";
        public string ObjectName = "";
        protected void Page_Load(object sender, EventArgs e)
        {
            if (SessionObject.UserId == -1)
                Response.Redirect("default.aspx" + Shared.ReturnTo(HttpContext.Current), true);
            var db = new dbEntities(Shared.ConnStr);

            var userid = SessionObject.UserId;
            if (Request.QueryString["AccessID"] != null)
            {
                AccessID = Convert.ToInt32(Request.QueryString["AccessID"]);
                var ac = db.Accesses.SingleOrDefault(p => p.ID == AccessID && p.UserID == SessionObject.UserId);
                if (ac != null)
                {
                    // The grant applies only when it belongs to the signed-in user; userid then
                    // becomes the granting account.
                    userid = ac.FromUserID;
                }
            }

            var u = Shared.UserGet(userid);

            //grab alerts and credits in case updated
            if (u.UserID == SessionObject.UserId)
            {
                // Skipped when viewing through a grant, so the session keeps the signed-in user's
                // own counters.
                SessionObject.AlertsSent = u.AlertsSent;
                SessionObject.SmsCredits = u.SMSCredits;
            }

            var connectedEntries = Shared.ObjectLists.Where(p => p.UserID == u.UserID && p.IsConnected && p.LastConnected > Shared.CurrentDate.AddMinutes(-10)).OrderByDescending(p => p.ID).ToList();
            if (connectedEntries.Count == 0)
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
                if (Request.Cookies["uselanip"].Value.ToLower() == "false")
                {
                    bLanip = false;
                }
            }


            // Uses the server on the query-string port, or otherwise the connected server with the
            // highest ID. A missing port converts to 0.
            FormatOverview(connectedEntries.FirstOrDefault(p => p.Port == Convert.ToInt32(Request.QueryString["port"])) ?? connectedEntries.First(),bLanip);

            // Replaces only the displayed address. The real URL was already written into Jsinit by
            // FormatOverview.
            if (connectedEntries.Count > 1)
                ServerAddress = "Multiple Servers";

            Port = Convert.ToInt32(Request.QueryString["port"]);


            // Every value goes through Convert.ToInt32, so Jsinit receives integers only; a
            // non-numeric value throws.
            Jsinit += "var OTID=" + Convert.ToInt32(Request.QueryString["otid"]) + ", OID=" + Convert.ToInt32(Request.QueryString["id"]) + ", PORT=" + Port + ";";
            backlink = "detail.aspx?port=" + Port + "&id=" + Request.QueryString["id"] + "&otid=" + Request.QueryString["otid"];
            if (AccessID > 0)
                backlink += "&AccessID=" + AccessID;

            // ObjectName stays empty when no line matched the requested type and id, and is then
            // shown as "Not Found".
            if (ObjectName == "")
                ObjectName = "Not Found";
            db.Dispose();

        }
        /// <summary>
        /// A line matches when its first field equals otid as text and its id equals id as an
        /// integer. The name is shortened to 35 characters and HTML-encoded, and the last matching
        /// line wins.
        /// </summary>
        private void FormatOverview(ObjectList iol, bool bLanip)
        {
            bool bLan;
            ServerAddress = Shared.ServerURL(iol, bLanip, Shared.RemoteIP, out bLan);

            // Exposes the base URL and the server's auth code to the page script as SERVERADDRESS
            // and AUTH.
            Jsinit += "var SERVERADDRESS=\"" + ServerAddress + "\";var AUTH=\"" + iol.AuthenticationCode + "\";";

            string[] l = iol.ObjectList1.Trim('\n').Split('\n');

            foreach (string config in l)
            {
                var p = config.Split(',');

                if (p[0] != "OK")
                {
                    string name = Shared.Shorten(p[3], 35);
                    int objectid = Convert.ToInt32(p[1]);

                    if ((p[0] == Request.QueryString["otid"]) && (objectid == Convert.ToInt32(Request.QueryString["id"])))
                    {
                        ObjectName = HttpUtility.HtmlEncode(name);
                    }
                }
            }
        }
    }
}
