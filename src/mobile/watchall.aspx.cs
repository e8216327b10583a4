/*
 * Builds the data for the watch-all page from an account's servers connected within the last ten
 * minutes, sorted by computer name. Objects receives a JavaScript array of sections, one per
 * server, whose rowItems are the server's cameras and microphones. Alongside it the code fills
 * per-server variables in Jsinit, a comma-separated port list in JsPorts, object keys to start
 * watching in JsWatchInit, and HTML warnings. Page_Load resolves the account and access mask, then
 * calls FormatConnect per server. FormatConnect appends to those shared string fields and filters
 * objects through CheckAccess.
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
using System.Text;

namespace iSpyCentral.mobile
{
    public class Watchall : Page
    {
        /// <summary>
        /// One parsed object line: type 1 is a microphone and 2 a camera. Micpairid is the ObjectId
        /// of the microphone paired with a camera, or -1.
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

        protected PlaceHolder pnlNewConnection;
        protected NotConnected NotConnected1;
        protected PlaceHolder pnlConnected;

        public int iVersion = 1;
        public string Jsinit = "";
        public string JsPorts = "";
        public string JsWatchInit = "";
        public string RestrictIPAddress = "";
        /// <summary>
        /// Defaults to an empty array literal, so the page script still gets valid JavaScript when
        /// no server is connected.
        /// </summary>
        public string Objects = "[]";
        public string ServerAddress = "";
        public string List = "";
        public string Warnings = "";
        public int AccessID = 0;
        /// <summary>
        /// Lower-cased, trimmed group names from the grant. They are consulted only when _isAccess
        /// is set.
        /// </summary>
        private readonly List<string> _accessMask = new List<string>();
        private bool _isAccess;
        /// <summary>
        /// Any AccessID, matched or not, points the back link at access.aspx with that ID; without
        /// one it points to the overview.
        /// </summary>
        public string backlink = "overview.aspx";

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
                    // The grant applies only when it belongs to the signed-in user; the granting
                    // account's servers are then shown.
                    userid = ac.FromUserID;
                    if (!String.IsNullOrEmpty(ac.AccessMask))
                    {
                        foreach (string s in ac.AccessMask.ToLower().Trim().Split(','))
                        {
                            if (s.Trim() != "")
                                _accessMask.Add(s.Trim());
                        }
                    }
                    // Set even when the mask is empty; CheckAccess then lets every object through.
                    _isAccess = true;
                }

                backlink = "access.aspx?AccessID=" + AccessID;
            }

            var u = Shared.UserGet(userid);

            //grab alerts and credits in case updated
            if (u.UserID == SessionObject.UserId)
            {
                SessionObject.AlertsSent = u.AlertsSent;
                // Refreshed only for the user's own account, not when viewing through a grant.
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

            var sbServer = new StringBuilder("");

            //subscribed

            var bLanip = true;

            if (Request.Cookies["uselanip"] != null)
            {
                if (Request.Cookies["uselanip"].Value.ToLower() == "false")
                {
                    bLanip = false;
                }
            }

            // Sections appear alphabetically by computer name. OrderBy is stable, so servers with
            // equal names keep highest-ID-first order.
            connectedEntries = connectedEntries.OrderBy(p=>p.ComputerName).ToList();
            // Produces e.g. [{ section: "Office", id: 8080, rowItems: [...]},{...}]. Computer
            // names are JavaScript-string-encoded.
            sbServer.Append("[");
            foreach (var iol in connectedEntries)
            {
                sbServer.Append("{ section: \"");
                sbServer.Append(HttpUtility.JavaScriptStringEncode(iol.ComputerName));
                sbServer.Append("\", id: ");
                sbServer.Append(iol.Port);
                sbServer.Append(", rowItems: [");

                // subscribed is always true here, so every server whose Loopback is false adds an
                // "unavailable remotely" warning.
                sbServer.Append(FormatConnect(iol, true, bLanip, u));
                sbServer.Append("]},");
            }
            // Length above 1 means at least one section follows "[", so the trailing comma is
            // removed.
            if (sbServer.Length > 1)
                sbServer.Remove(sbServer.Length - 1, 1);
            sbServer.Append("]");

            if (connectedEntries.Count > 1)
                ServerAddress = connectedEntries.Count + " Servers";

            // Drops the trailing comma left by FormatConnect, e.g. leaving "2_5_8080","1_4_8080".
            JsWatchInit = JsWatchInit.Trim(',');

            Objects = sbServer.ToString();
            JsPorts = JsPorts.Trim(',');
            db.Dispose();




        }
        /// <summary>
        /// Writes the per-server variables port_N (auth code), server_N (URL), server_N_lan and
        /// name_N before any parsing. They therefore exist even when the method returns early. The
        /// return value is the comma-separated row literals for one section.
        /// </summary>
        private string FormatConnect(ObjectList iol, bool subscribed, bool bLanip, User u)
        {
          
            var sb = new StringBuilder("");

            Jsinit += "var port_" + iol.Port + "=\"" + iol.AuthenticationCode + "\";";
            JsPorts += iol.Port + ",";
            bool bLan;

            ServerAddress = Shared.ServerURL(iol, bLanip, Shared.RemoteIP, out bLan);

            Jsinit += "var server_" + iol.Port + "=\"" + ServerAddress + "\";";
            Jsinit += "var server_" + iol.Port + "_lan=" + bLan.ToString().ToLower() + ";";
            // Servers without a computer name are labelled "port N".
            string computerName = "port " + iol.Port;
            if (!String.IsNullOrEmpty(iol.ComputerName))
                computerName = iol.ComputerName;

            computerName = HttpUtility.JavaScriptStringEncode(computerName);
            Jsinit += "var name_" + iol.Port + "=\"" + computerName + "\";";


            // A null object list yields an empty rowItems array, while the server's variables
            // remain in Jsinit.
            if (iol.ObjectList1 == null)
                return "";

            if (!Convert.ToBoolean(iol.Loopback))
            {
                if (subscribed)
                {
                    //offline
                    Warnings += HttpUtility.HtmlEncode(iol.ComputerName) + " - is unavailable remotely.";
                }
            }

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
                        string groups = config.Length >= 7 ? config[6] : "";
                        int micpairid = -1;
                        // The access filter runs before the EXCLUDE check, and either one rejects
                        // the line.
                        if (_isAccess && !CheckAccess(groups))
                            continue;
                        if (config.Length >= 9)
                        {
                            talk = Convert.ToBoolean(config[8]);
                        }


                        if (groups.IndexOf("EXCLUDE", StringComparison.OrdinalIgnoreCase) != -1)
                            continue;
                        int objectType = Convert.ToInt32(config[0]);
                        // A camera line with fewer than 10 fields gives the whole server empty
                        // rows plus a warning. name_ variables already written for earlier lines
                        // stay in Jsinit.
                        if (objectType == 2 && config.Length < 10)
                        {
                            Warnings += HttpUtility.HtmlEncode(iol.ComputerName) + " is running an old version of talrania.";
                            return "";
                        }
                        int objectId = Convert.ToInt32(config[1]);
                        int ptz = -1;
                        if ((config.Length >= 8) && (objectType == 2))
                        {
                            ptz = Convert.ToInt32(config[7]);

                            if (config.Length >= 10)
                                micpairid = Convert.ToInt32(config[9]);
                    }
                        configs.Add(new ItemConfig(objectType, objectId, active, name, groups, ptz, talk, micpairid, iol.Port));

                        // Example: camera 5 named Door on port 8080 yields var
                        // name_8080_2_5="Door";
                        Jsinit += "var name_"+iol.Port+"_" + objectType + "_" + objectId + "=\"" + HttpUtility.JavaScriptStringEncode(name) + "\";";

                    }
                }
            }

            foreach (var cfg in configs)
            {
                {
                    // A microphone paired with a camera is not listed on its own. Instead Jsinit
                    // maps it to the first such camera, e.g. var pair_8080_1_3=5;
                    if ((cfg.ObjectType == 1) && (configs.Count(p => (p.ObjectType == 2) && (p.Micpairid == cfg.ObjectId)) > 0))
                    {
                        var camera = configs.First(p => (p.ObjectType == 2) && (p.Micpairid == cfg.ObjectId));
                        Jsinit += "var pair_" + iol.Port + "_1_" + cfg.ObjectId + "=" + camera.ObjectId + ";";
                        continue;
                    }

                    // Watch keys take the form type_id_port, e.g. "2_5_8080".
                    JsWatchInit += "\"" + cfg.ObjectType + "_" + cfg.ObjectId + "_" + iol.Port + "\",";
                }
                {
                    string thumb = "";
                    if (cfg.ObjectType == 1)
                    {
                        thumb = "../watchpage/mic_on.png";
                        if (!cfg.Active)
                            thumb = "../watchpage/mic_off.png";
                    }
                    if (cfg.ObjectType == 2)
                    {
                        // Cameras always get a livefeed thumbnail whatever their online state.
                        // Types other than 1 and 2 keep an empty thumbURL.
                        thumb = ServerAddress + "livefeed?oid=" + cfg.ObjectId + "&thumb=1&auth=" +
                                iol.AuthenticationCode;
                    }


                    // Each row looks like {name: "Door",type: 2,id: 5,online: true,port: 8080,PTZ:
                    // -1,color:"#fff",thumbURL:"...",events: []}
                    sb.Append("{name: \"");
                    sb.Append(HttpUtility.JavaScriptStringEncode(cfg.Name));

                    sb.Append("\",type: ");
                    sb.Append(cfg.ObjectType);
                    sb.Append(",id: ");
                    sb.Append(cfg.ObjectId);
                    sb.Append(",online: ");
                    sb.Append(cfg.Active.ToString().ToLower());
                    sb.Append(",port: ");
                    sb.Append(cfg.Port);
                    sb.Append(",PTZ: ");
                    sb.Append(cfg.PTZ);
                    sb.Append(",color:\"#fff\",thumbURL:\"");
                    sb.Append(thumb);
                    sb.Append("\",events: []},");
                }
            }

            return sb.ToString().Trim(',');

        }

        /// <summary>
        /// An empty mask returns true. Otherwise groups are decoded from "&amp;comma;", lower-cased
        /// and split, and the check passes when any non-blank group is in the mask. Null or empty
        /// groups fail.
        /// </summary>
        private bool CheckAccess(string groups)
        {
            if (_accessMask.Count == 0)
                return true;

            var canAccess = false;

            if (!String.IsNullOrEmpty(groups))
            {
                groups = groups.Replace("&comma;", ",");
                canAccess = groups.ToLower().Trim().Split(',').Where(s => s.Trim() != "").
                    Any(s => _accessMask.Contains(s.Trim()));
            }
            return canAccess;
        }
    }
}
