/*
 * Sets up the live view of one camera. It resolves the account (own or granted), then takes that
 * account's server on the requested port that connected within ten minutes. FormatImage scans the
 * server's object list for an active camera with the requested id. It fills the feed URL, the
 * camera, port and PTZ ids, an optional Listen link and a heading. Page_Load then writes the ids
 * into Jsinit and builds a back link from the back query value.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;

using System.Web.UI.WebControls;
using iSpyCentralDA;
using iSpyCentral.mobile.controls;
using System.Globalization;

namespace iSpyCentral.mobile
{
    public class Watchlive : Page
    {
        protected PlaceHolder pnlNewConnection;
        protected NotConnected NotConnected1;
        protected PlaceHolder pnlConnected;

        public int iVersion = 1;
        public string img = "";
        public string backlink = "";
        public string FeedAddress = "";
        public string PTZID = "-1";
        public string CAMID = "";
        public string CAMPORT = "";
        public string Jsinit = "";
        public string NavBar = "";
        public int AccessID = 0;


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
                    // Applies only when the grant belongs to the signed-in user; the camera is
                    // then looked up on the granting account.
                    userid = ac.FromUserID;
                }
            }

            var u = Shared.UserGet(userid);

            //grab alerts and credits in case updated
            if (u.UserID == SessionObject.UserId)
            {
                SessionObject.AlertsSent = u.AlertsSent;
                SessionObject.SmsCredits = u.SMSCredits;
            }
            var port = Convert.ToInt32(Request.QueryString["port"]);
            // The port is part of the filter; when several entries match, the highest ID is used.
            var connectedEntries = Shared.ObjectLists.Where(p => (p.UserID == u.UserID) && (p.IsConnected) && (p.LastConnected > Shared.CurrentDate.AddMinutes(-10)) && (p.Port == port)).OrderByDescending(p => p.ID).ToList();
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
            
            // FormatImage returns "" when the camera is missing, inactive or excluded, and that is
            // replaced by a not-found message.
            img = FormatImage(connectedEntries.First(), bLanip, u);
            if(img=="")
                img = "<h2>Not Found</h2><ul class=\"data\"><li><p>Oops! Couldn't find that camera (or it's now offline)</p></li></ul>";


            Jsinit += "var OTID=" + Convert.ToInt32(Request.QueryString["otid"]) + ", OID=" + Convert.ToInt32(Request.QueryString["id"]) + ", PORT=" + port + ";";
            var back = Request.QueryString["back"];
            // back is accepted only as a bare page name without ':', '/' or '\'; anything else
            // becomes "overview". Example: back=detail gives detail.aspx?port=8080&id=5&otid=2.
            if (back == null || back.IndexOfAny(new[] { ':', '/', '\\' }) != -1)
                back = "overview";
            // The page name is HTML-encoded, the id is forced to an integer, and otid is fixed at
            // 2.
            backlink = HttpUtility.HtmlEncode(back) + ".aspx?port=" + port + "&id=" + Convert.ToInt32(Request.QueryString["id"]) + "&otid=2";

            if (AccessID > 0)
                backlink += "&AccessID=" + AccessID;
            db.Dispose();
        }
      

     
        /// <summary>
        /// SERVERADDRESS and AUTH are written to Jsinit before scanning, so they are set even when
        /// no camera matches. The first matching line returns.
        /// </summary>
        private string FormatImage(ObjectList iol, bool bLanip, User u)
        {
            bool bLan;
            string ServerAddress = Shared.ServerURL(iol, bLanip, Shared.RemoteIP, out bLan);

            Jsinit += "var SERVERADDRESS=\"" + ServerAddress + "\";var AUTH=\"" + iol.AuthenticationCode + "\";"; 

            string[] l = iol.ObjectList1.Trim('\n').Split('\n');

            foreach (string config in l)
            {
                var p = config.Split(',');

                if (p[0] != "OK")
                {
                    bool active = Convert.ToBoolean(p[2]);
                    string name = Shared.Shorten(p[3],35);
                    int objectid = Convert.ToInt32(p[1]);
                    // EXCLUDE is checked only when the groups field exists, i.e. the line has at
                    // least 7 fields.
                    if ((p.Length >= 7) && (p[6].IndexOf("EXCLUDE", StringComparison.OrdinalIgnoreCase) != -1))
                        continue;
                    {

                        if (active)
                        {
                            // Matches type "2" as text and id as an integer. Inactive cameras
                            // never match, so an offline camera shows the not-found message.
                            if ((p[0] == "2") && (objectid == Convert.ToInt32(Request.QueryString["id"])))
                            {
                                if (p.Length >= 10)
                                {
                                    //show audio icon
                                    var micpair = Convert.ToInt32(p[9]);
                                    // A pair value of -1 means no paired microphone. Otherwise a
                                    // Listen item calls playaudio with that microphone's id.
                                    if (micpair > -1)
                                        NavBar = "<li><a id=\"Listen\" onclick=\"playaudio(" + micpair +  ")\">Listen</a></li>";
                                }

                                // PTZ is passed on as the raw text of field 7, or "-1" when the
                                // line is shorter.
                                var ptz = "-1";
                                if (p.Length >= 8)
                                    ptz = p[7];

                                PTZID = ptz;
                                CAMID = objectid.ToString(CultureInfo.InvariantCulture);
                                CAMPORT = iol.Port.ToString(CultureInfo.InvariantCulture);

                                // Unlike the thumbnails elsewhere, this feed URL has no thumb
                                // parameter.
                                FeedAddress = ServerAddress + "livefeed?oid=" + objectid + "&auth=" + iol.AuthenticationCode;
                                return "<h3>" + HttpUtility.HtmlEncode(name) + "</h3>";
                            }
                        }
                    }
                }
            }
            return "";
        }

    }
}
