/*
 * Builds the mobile overview page for the signed-in user. It lists the access grants the user
 * holds and chooses whose servers to show: the user's own, or the account behind a matching
 * AccessID. It then renders one list item for each microphone and camera reported by every server
 * that connected in the last ten minutes. Page_Load sets up the panels and the access mask, then
 * calls FormatOverview once per server. FormatOverview parses that server's comma-separated object
 * list, filters it by the EXCLUDE marker and the access mask, and returns HTML. It also overwrites
 * ServerAddress, so Page_Load replaces that value afterwards only when more than one server is
 * listed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;

using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using iSpyCentralDA;
using iSpyCentral.mobile.controls;

namespace iSpyCentral.mobile
{
    public class Overview : Page
    {
        /// <summary>
        /// One parsed line of a server's object list. FormatOverview renders ObjectType 1 as a
        /// microphone and 2 as a camera. Micpairid holds the ObjectId of the microphone paired with
        /// a camera, or -1 when the camera has none.
        /// </summary>
        public struct ItemConfig
        {
            public readonly int ObjectType;
            public readonly int ObjectId;
            public readonly bool Active;
            public readonly string Name;
            public readonly string Groups;
            public readonly int PTZ;
            public readonly bool Talk;
            public readonly int Micpairid;
            public readonly int Port;

            public ItemConfig(int objectType, int objectId, bool active, string name, string groups, int ptz, bool talk,
                              int micpairid, int port)
            {
                ObjectType = objectType;
                ObjectId = objectId;
                Active = active;
                Name = name;
                Groups = groups;
                PTZ = ptz;
                Talk = talk;
                Micpairid = micpairid;
                Port = port;
            }
        }

        protected HtmlGenericControl ulSubMenu;
        protected HtmlGenericControl liremote;
        protected PlaceHolder pnlAccess;
        protected PlaceHolder pnlNewConnection;
        protected NotConnected NotConnected1;
        protected PlaceHolder pnlConnected;

        /// <summary>
        /// Strings read by the page markup. List is the concatenated items of all servers,
        /// ServerAddress is the last server's URL or a server count, and AccessList holds one link
        /// per access grant.
        /// </summary>
        public string List = "";
        public string ServerAddress = "";
        public string AccessList = "";
        public int AccessID;
        /// <summary>
        /// Lower-cased, trimmed group names from the selected grant. While it is empty,
        /// FormatOverview applies no group filtering.
        /// </summary>
        private readonly List<string> _accessMask = new List<string>();


        protected void Page_Load(object sender, EventArgs e)
        {
            // Sessions with UserId -1 are sent to the login page with a return target. The true
            // argument ends the response, so nothing below runs for them.
            if (SessionObject.UserId == -1)
                Response.Redirect("default.aspx" + Shared.ReturnTo(HttpContext.Current), true);

            //grab alerts and credits in case updated
            var u = Shared.UserGet(SessionObject.UserId);
            SessionObject.AlertsSent = u.AlertsSent;
            SessionObject.SmsCredits = u.SMSCredits;

            var db = new dbEntities(Shared.ConnStr);

            // Grants are ordered newest first by ID. Each becomes a link to access.aspx carrying
            // its ID, with the username HTML-encoded.
            var accessList = db.Accesses.Where(p => p.UserID == SessionObject.UserId).OrderByDescending(p=>p.ID).ToList();
            if (accessList.Count > 0)
            {
                foreach (var ac in accessList)
                    AccessList += "<li><a href=\"access.aspx?AccessID=" + ac.ID + "\" data-ajax=\"false\">" + HttpUtility.HtmlEncode(ac.User.Username) + "</a></li>";
            }
            pnlAccess.Visible = AccessList != "";

            // owner defaults to the signed-in user. An AccessID switches it only when a grant with
            // that ID also belongs to the current user, so a foreign ID leaves owner unchanged. A
            // non-numeric AccessID makes Convert.ToInt32 throw.
            var owner = u;
            if (Request.QueryString["AccessID"] != null)
            {
                AccessID = Convert.ToInt32(Request.QueryString["AccessID"]);
                var a = db.Accesses.SingleOrDefault(p => p.ID == AccessID && p.UserID == SessionObject.UserId);
                if (a != null)
                {
                    owner = a.User;
                    if (!String.IsNullOrEmpty(a.AccessMask))
                        _accessMask.AddRange(a.AccessMask.ToLower().Split(',').Select(g => g.Trim()).Where(g => g != ""));
                }
            }
            // Only owner's servers that are flagged connected and reported within the last ten
            // minutes count. They are ordered most recent first, which is the order their items
            // are rendered in.
            var connectedEntries = Shared.ObjectLists.Where(p => p.UserID == owner.UserID && p.IsConnected && p.LastConnected > Shared.CurrentDate.AddMinutes(-10)).OrderByDescending(p => p.LastConnected).ToList();
          
            var q = "";


            if (connectedEntries.Count == 0)
            {

                pnlNewConnection.Visible = true;
                pnlConnected.Visible = false;

            }
            liremote.Visible = SessionObject.IsAdmin;
            
            // Holding any access grant hides the new-connection prompt, even when the user has no
            // connected server of their own.
            pnlAccess.Visible = AccessList != "";
            if (pnlAccess.Visible)
                pnlNewConnection.Visible = false;
            
                // With servers, the connected panel replaces the prompt; without any, the submenu
                // is hidden as well.
                if (connectedEntries.Count > 0)
                {
                    
                    pnlNewConnection.Visible = false;
                    pnlConnected.Visible = true;
                    var bLanip = true;

                    // LAN addresses are preferred unless a uselanip cookie holds "false" in any
                    // letter case. The flag is passed through to Shared.ServerURL.
                    if (Request.Cookies["uselanip"] != null)
                    {
                        if (Request.Cookies["uselanip"].Value.ToLower() == "false")
                        {
                            bLanip = false;
                        }
                    }
                    // Appends each server's items in the order of connectedEntries. Each call also
                    // resets ServerAddress, so the oldest server's URL is left in it.
                    q = connectedEntries.Aggregate(q, (current, iol) => current + (FormatOverview(iol, bLanip, u)));

                    // With two or more servers, ServerAddress shows a count such as "3 Servers"
                    // instead of the last URL.
                    if (connectedEntries.Count > 1)
                        ServerAddress = connectedEntries.Count + " Servers";

                    List = q;
                }
                else
                    ulSubMenu.Visible = false;
                db.Dispose();

        }
        /// <summary>
        /// Collects every usable line into configs first, so that microphone/camera pairing can be
        /// checked across the whole list before any HTML is built.
        /// </summary>
        private string FormatOverview(ObjectList iol, bool bLanip, User u)
        {
            //decide whether to use LAN or WAN address

            var q = "";

            bool bLan;

            // ServerURL picks the base address from the LAN preference and the client's IP. Camera
            // thumbnails below are built on this value.
            ServerAddress = Shared.ServerURL(iol, bLanip,Shared.RemoteIP, out bLan);

            // Fields per line: type, id, active, name, then groups at index 6, PTZ at 7, talk at 8
            // and mic pair at 9. Blank lines and lines whose first field is "OK" are skipped.
            string[] cfglines = iol.ObjectList1.Trim('\n').Split('\n');


            var configs = new List<ItemConfig>();

            foreach (string t in cfglines)
            {
                if (!String.IsNullOrEmpty(t))
                {
                    var config = t.Split(new[] {','});
                    if (config[0] != "OK")
                    {
                        bool talk = false;
                        bool active = Convert.ToBoolean(config[2]);
                        string name = config[3];
                        // Lines with fewer than 7 fields get empty groups. Empty groups cannot
                        // match a non-empty access mask, so those items are hidden under a grant.
                        string groups = config.Length >= 7 ? config[6] : "";
                        int micpairid = -1;
                        if (config.Length >= 9)
                        {
                            talk = Convert.ToBoolean(config[8]);
                        }
                        // "EXCLUDE" anywhere in the groups, in any letter case, hides the item.
                        if (groups.IndexOf("EXCLUDE", StringComparison.OrdinalIgnoreCase) != -1)
                            continue;
                        // Commas inside groups are stored as "&comma;" and decoded before
                        // splitting. Example: groups "Front&comma;Yard" passes with mask ["yard"]
                        // and is skipped with mask ["garage"].
                        if (_accessMask.Count > 0 && !groups.Replace("&comma;", ",").ToLower().Split(',').Any(g => _accessMask.Contains(g.Trim())))
                            continue;
                        int objectType = Convert.ToInt32(config[0]);
                        // A camera line with fewer than 10 fields returns an empty string for the
                        // whole server, dropping items already collected from it.
                        if (objectType == 2 && config.Length < 10)
                        {
                            return "";
                        }
                        int objectId = Convert.ToInt32(config[1]);
                        int ptz = -1;

                        // PTZ and mic pair are read only for cameras; microphones keep -1 for
                        // both.
                        if ((config.Length >= 8) && (objectType == 2))
                        {
                            ptz = Convert.ToInt32(config[7]);

                            if (config.Length >= 10)
                                micpairid = Convert.ToInt32(config[9]);
                        }

                        configs.Add(new ItemConfig(objectType, objectId, active, name, groups, ptz, talk, micpairid, iol.Port));
                    }
                }
            }

            //subscribed, build the list
            var rand = new Random();
            // Each render uses a new random r value, so every camera thumbnail URL differs from
            // the one on the previous load.
            foreach (var cfg in configs)
            {
                // A microphone is not listed on its own when any camera's Micpairid equals its
                // ObjectId. Example: a camera with Micpairid 3 hides microphone 3.
                if ((cfg.ObjectType == 1) && (configs.Count(p => (p.ObjectType == 2) && (p.Micpairid == cfg.ObjectId)) > 0))
                {
                    continue;
                }
                switch (cfg.ObjectType)
                {
                    // Microphones get a static on or off icon and link to detail.aspx with otid=1.
                    // AccessID is carried along so the detail page resolves the same account.
                    case 1:
                        {
                            string link = "detail.aspx?port=" + iol.Port + "&id=" + cfg.ObjectId + "&otid=1";
                            if (AccessID > 0) link += "&AccessID=" + AccessID;
                            string mName = cfg.Name;
                            string thumb = "micoff.jpg";
                            if (cfg.Active)
                                thumb = "micon.jpg";
                            q += "<li data-ajax=\"false\">";
                            q += "<a href=\"" + link + "\" data-ajax=\"false\">";
                            q += "<img src=\"" + thumb + "\"/>";
                            q += "<h3>" + HttpUtility.HtmlEncode(mName) + "</h3>";
                            q += "<p>";
                            q += cfg.Active ? "Online" : "Offline";
                            q += "</p>";
                            q += "</a></li>";

                            break;
                        }
                    // An active camera uses a live thumbnail from the server's livefeed endpoint,
                    // authorised by the server's authentication code. An inactive camera shows a
                    // static offline image.
                    case 2:
                        {
                            string link = "detail.aspx?port=" + iol.Port + "&id=" + cfg.ObjectId + "&otid=2";
                            if (AccessID > 0) link += "&AccessID=" + AccessID;
                            string sName = cfg.Name;
                            string thumb = "camoffline.jpg";
                            if (cfg.Active)
                            {
                                thumb = ServerAddress + "livefeed?oid=" + cfg.ObjectId + "&thumb=1&auth=" +
                                        iol.AuthenticationCode + "&r=" + rand.Next();
                            }
                            q += "<li data-ajax=\"false\">";
                            q += "<a href=\"" + link + "\" data-ajax=\"false\">";
                            q += "<img src=\"" + thumb + "\"/>";
                            q += "<h3>" + HttpUtility.HtmlEncode(sName) + "</h3>";
                            q += "<p>";
                            q += cfg.Active ? "Online" : "Offline";
                            q += "</p>";
                            q += "</a></li>";

                            break;
                        }
                }
            }
            return q;
        }
    }
}
