/*
 * Mobile detail page for one object on a connected server, chosen by the otid (type), id and port
 * query values. Page_Load decides whose servers to read: the current user's, or a sharing user's
 * through an Access row the user owns, along with that row's read-only flag. It then finds the
 * newest recently connected server on the requested port and hands it to FormatObject.
 * FormatObject fills ObjectName, the options links and the Jsinit script variables. If no server
 * matches, only the not-connected panel is shown.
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
    public partial class Detail : Page
    {
        public int AccessID;
        public int iVersion = 1;
        public string html = "", ObjectName = "", Jsinit = "";
        public string options = "", backlink = "overview.aspx";
        protected HtmlGenericControl navBar;
        protected PlaceHolder pnlNewConnection;
        protected controls.NotConnected NotConnected1;
        protected PlaceHolder pnlConnected;
        protected Literal ltlDownload;
        protected Literal ltlYouTube;
        protected PlaceHolder phDelete;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Anonymous sessions (user id -1) go to the login page with a return target.
            if (SessionObject.UserId == -1) Response.Redirect("default.aspx" + Shared.ReturnTo(HttpContext.Current), true);

            using (var db = new dbEntities(Shared.ConnStr))
            {
                var userid = SessionObject.UserId;
                var read = false;
                if (Request.QueryString["AccessID"] != null)
                {
                    AccessID = Convert.ToInt32(Request.QueryString["AccessID"]);
                    // The Access row must belong to the current user. If none matches, the page
                    // keeps showing the user's own servers, but the back link still points at the
                    // access page.
                    var a = db.Accesses.SingleOrDefault(p => p.ID == AccessID && p.UserID == SessionObject.UserId);
                    if (a != null)
                    {
                        userid = a.FromUserID;
                        read = a.ReadOnly;
                    }

                    backlink = "access.aspx?AccessID=" + AccessID;
                }

                User u = Shared.UserGet(userid);
                // Session counters are refreshed only when viewing one's own account, not a shared
                // one.
                if (u.UserID == SessionObject.UserId)
                {
                    SessionObject.AlertsSent = u.AlertsSent;
                    SessionObject.SmsCredits = u.SMSCredits;
                }

                var otid = Convert.ToInt32(Request.QueryString["otid"]);

                // Missing query values convert to 0 and non-numeric ones throw. For example,
                // otid=2&id=5&port=8080 with read-only access emits "var OTID=2, OID=5,
                // PORT=8080,READONLY=true;".
                Jsinit += "var OTID=" + otid + ", OID=" + Convert.ToInt32(Request.QueryString["id"]) + ", PORT=" + Convert.ToInt32(Request.QueryString["port"]) + ",READONLY=" + read.ToString().ToLower() + ";";

                ltlYouTube.Visible = (otid == 2);
                int port = Convert.ToInt32(Request.QueryString["port"]);
                // A server counts as live only when it is flagged connected and was seen within
                // the last ten minutes. Among the user's live servers, the one with the highest ID
                // on the requested port wins.
                var server = Shared.ObjectLists.Where(p => (p.UserID == u.UserID) && p.IsConnected &&
                                                      p.LastConnected > Shared.CurrentDate.AddMinutes(-10)).OrderByDescending(p => p.ID).
                    FirstOrDefault(p => p.Port == port);

                if (server == null)
                {
                    pnlNewConnection.Visible = true;
                    pnlConnected.Visible = false;
                    db.Dispose();
                    return;
                }
                pnlNewConnection.Visible = false;
                pnlConnected.Visible = true;
                var bLanip = true;
                // The LAN address is preferred unless the uselanip cookie holds "false" in any
                // case.
                if (Request.Cookies["uselanip"] != null)
                {
                    if (Request.Cookies["uselanip"].Value.ToLower() == "false") bLanip = false;
                }
                FormatObject(server, bLanip, u, read);

                // FormatObject leaves ObjectName empty when no record matches otid and id.
                if (ObjectName == "")
                {
                    html = @"<h2>Not Found</h2><ul class=""data""><li><p>Oops! Couldn't find that device</p></li></ul>";
                    ObjectName = @"Not Found";
                }
                phDelete.Visible = !read;
            }
        }

        /// <summary>
        /// Each line of iol.ObjectList1 is a comma-separated record: type id, object id, enabled
        /// flag, name and, optionally, a talk flag at index 8. Lines starting with "OK" are
        /// skipped. Only the first record matching the query's otid and id is used.
        /// </summary>
        private void FormatObject(ObjectList iol, Boolean bLanip, User u, Boolean read)
        {
            Boolean bLan;
            var url = Shared.ServerURL(iol, bLanip, Shared.RemoteIP, out bLan);

            Jsinit += "var SERVERADDRESS=\"" + url + "\";var AUTH=\"" + iol.AuthenticationCode + "\";";

            var lines = iol.ObjectList1.Trim('\n').Split('\n');
            foreach (var line in lines)
            {
                var args = line.Split(',');
                if (args[0] != "OK")
                {
                    var isEnabled = Convert.ToBoolean(args[2]);
                    var oid = Convert.ToInt32(args[1]);
                    var typeid = Convert.ToInt32(args[0]);
                    bool talk = false;
                    if (args.Length >= 9)
                    {
                        talk = Convert.ToBoolean(args[8]);
                    }
                    if (typeid == Convert.ToInt32(Request.QueryString["otid"]) &&
                        oid == Convert.ToInt32(Request.QueryString["id"]))
                    {
                        ObjectName = HttpUtility.HtmlEncode(Shared.Shorten(args[3], 35));

                        options = "";
                        // Enabled type 2 objects get a Live link, plus a Talk link when the talk
                        // flag is set. Both links carry AccessID when the page is viewed through
                        // an access grant.
                        if (typeid == 2 && isEnabled)
                        {
                            options += "<li><a href=\"watchlive.aspx?port=" + iol.Port + "&id=" + oid + "&otid=" + typeid + "&back=detail";
                            if (AccessID > 0) options += "&AccessID=" + AccessID;
                            options += "\">Live</a></li>";

                            if (talk)
                            {
                                options += "<li><a href=\"talk.aspx?port=" + iol.Port + "&id=" + oid + "&otid=" + typeid;
                                if (AccessID > 0) options += "&AccessID=" + AccessID;
                                options += "\">Talk</a></li>";
                            }
                        }
                        if (typeid == 1 && isEnabled && iVersion > 4530)
                        {
                            options += "<li><a onclick=\"playaudio(" + oid + ")\" id=\"Listen\">Listen</a></li>";
                        }
                        // Read-only access stops here, so the Options, On/Off and Record links are
                        // never added for it.
                        if (read) break;
                        options += "<li><a href=\"controlpanel.aspx?port=" + iol.Port + "&id=" + oid + "&otid=" + typeid;
                        if (AccessID > 0) options += "&AccessID=" + AccessID;
                        options += "\">Options</a></li>";

                        if (isEnabled)
                        {
                            options += "<li id=\"switch\"><a onclick=\"Switch(0)\">Off</a></li>";
                            options += "<li id=\"switch\"><a onclick=\"RecordSwitch()\" id=\"Record\">Record</a></li>";
                        }
                        else
                        {
                            options += "<li id=\"switch\"><a onclick=\"Switch(1)\">On</a></li>";
                        }

                        break;
                    }
                }
            }
            // With no links built, the nav bar is hidden.
            if (string.IsNullOrEmpty(options))
                navBar.Visible = false;
        }
    }
}
