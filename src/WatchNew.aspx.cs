/*
 * Renders the older monitoring page into public string fields that the page markup injects as
 * JavaScript and HTML. Unless the "useoldversion" content setting is "True" it redirects to
 * /monitor, and it requires a signed-in, licensed session. An optional AccessID switches the view
 * to another account's servers, possibly read-only and limited by a group mask. For each server
 * that connected within the last ten minutes, FormatConnect emits object entries, script variables
 * and file-manager nodes, with CanConnectServer and CheckAccess filtering by the mask. Page_Load
 * must set _accessMask and _isAccess before those helpers run, because they read that shared
 * state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using iSpyCentralDA;

namespace iSpyCentral
{
    public partial class WatchNew : Page
    {
        /// <summary>
        /// HTML links, one per access grant held by the signed-in user; the grant matching AccessID
        /// gets the "active" class.
        /// </summary>
        public string ServerList = "";
        /// <summary>
        /// Script source built up as var statements; FormatConnect adds per-port auth, address,
        /// name and pairing variables.
        /// </summary>
        public string Jsinit = "";
        /// <summary>
        /// Comma-separated ports from FormatConnect; the trailing comma is trimmed near the end of
        /// Page_Load.
        /// </summary>
        public string JsPorts = "";
        /// <summary>
        /// Quoted "type_id_port" keys, comma-separated, one per listed object.
        /// </summary>
        public string JsWatchInit = "";
        public string RestrictIPAddress = "";
        public string Version = "";
        /// <summary>
        /// JavaScript array literal of server sections, each with its rowItems; reset to "[]" when
        /// nothing was built.
        /// </summary>
        public string Objects = "[]";
        /// <summary>
        /// Quoted, JavaScript-encoded mask entries joined by commas.
        /// </summary>
        public string Groups = "";
        /// <summary>
        /// Gets "?AccessID=" plus the grant ID appended when a shared grant is being viewed.
        /// </summary>
        public string Poplink = "watch_pop.aspx";
        /// <summary>
        /// FormatConnect overwrites this with each server's URL, so it holds the last processed
        /// server; replaced by a count such as "3 Servers" when more than one server is live.
        /// </summary>
        public string ServerAddress = "";
        public string Warning = "";
        /// <summary>
        /// Nested ul/li markup: one folder per server, one per object, with Files, Grabs and Logs
        /// leaves.
        /// </summary>
        public StringBuilder FileManagerTree = new StringBuilder("");
        public string Warnings = "";

        /// <summary>
        /// Lower-cased, trimmed group names from the grant's AccessMask; empty means CheckAccess
        /// lets everything through.
        /// </summary>
        private readonly List<string> _accessMask = new List<string>();
        /// <summary>
        /// Initial tab index; int.TryParse leaves 0 when the value is absent or not a number.
        /// </summary>
        public int Inittab;
        /// <summary>
        /// True only when AccessID matched a grant whose UserID is the signed-in user.
        /// </summary>
        private bool _isAccess;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Any other value, including a missing one, gets a permanent redirect to /monitor and
            // the method stops.
            if (Shared.Content("useoldversion") != "True")
            {
                Response.RedirectPermanent("/monitor");
                return;
            }
            Version = "1";
            Response.Cache.SetExpires(DateTime.UtcNow.AddMinutes(-1));
            Response.Cache.SetCacheability(HttpCacheability.NoCache);
            // Redirect with endResponse true ends the request, so nothing below runs for an
            // anonymous session.
            if (SessionObject.UserId == -1)
            {
                Response.Redirect("login.aspx" + Shared.ReturnTo(HttpContext.Current), true);
            }
            if (!Shared.Licensed)
            {
                Response.Redirect("admin/licensing.aspx", true);
            }
            pnlMobileDevice.Visible = Shared.IsMobile(Request);
            // LAN addresses are preferred unless the uselanip cookie reads "false", compared
            // case-insensitively.
            bool bLanip = true;

            if (Request.Cookies["uselanip"] != null && Request.Cookies["uselanip"].Value.ToLower() == "false")
            {
                bLanip = false;
            }

            bool readonlyAccess = false;
            int aid = 0;
            dbEntities db = new dbEntities(Shared.ConnStr);
            int currentUserId = SessionObject.UserId;

            if (Request.QueryString["AccessID"] != null)
            {
                // Convert.ToInt32 throws FormatException on a non-numeric AccessID.
                aid = Convert.ToInt32(Request.QueryString["AccessID"]);
                // If no grant matches both the ID and the signed-in user, the page shows the
                // user's own servers, but aid stays set for the ServerList highlighting.
                var accessUser = db.Accesses.SingleOrDefault(p => p.ID == aid && p.UserID == SessionObject.UserId);
                if (accessUser != null)
                {
                    currentUserId = accessUser.FromUserID;
                    readonlyAccess = accessUser.ReadOnly;
                    if (!string.IsNullOrEmpty(accessUser.AccessMask))
                    {
                        // E.g. AccessMask " Front, Back,," gives mask entries "front" and "back",
                        // and Groups becomes "\"front\",\"back\"" after the Trim below.
                        var arrMask = accessUser.AccessMask.ToLower().Trim().Split(',');
                        foreach (string s in arrMask)
                        {
                            string sMask = s.Trim();
                            if (!string.IsNullOrEmpty(sMask))
                            {
                                _accessMask.Add(sMask);
                                Groups += "\"" + HttpUtility.JavaScriptStringEncode(sMask) + "\",";
                            }
                        }
                    }
                    _isAccess = true;
                    Poplink += "?AccessID=" + aid;
                }
            }
            Groups = Groups.Trim(',');

            Jsinit += "var READONLY=" + readonlyAccess.ToString().ToLower() + ";";
            Jsinit += "var ISACCESS=" + _isAccess.ToString().ToLower() + ";";

            var userac = Shared.UserGet(currentUserId);
            // Session alert and SMS counters are refreshed only when the loaded account is the
            // signed-in user's own.
            if( userac.UserID == SessionObject.UserId) {
                SessionObject.AlertsSent = userac.AlertsSent;
                SessionObject.SmsCredits = userac.SMSCredits;
            }
            DateTime dtRef = Shared.CurrentDate.AddMinutes(-10);
            // Only servers flagged connected with LastConnected inside the last ten minutes are
            // used.
            var ol = Shared.ObjectLists.Where(p => p.UserID == userac.UserID && p.IsConnected && p.LastConnected>dtRef).OrderByDescending(p => p.LastConnected).ToList();
            
            var objSb = new StringBuilder("");

            if (ol.Count == 0)
            {
                // With no live servers and no AccessID requested, a user holding grants is sent to
                // the newest grant (highest ID). db is disposed first because the redirect ends
                // the request.
                if (Request.QueryString["AccessID"] == null)
                {
                    var accessUser = db.Accesses.Where(p => p.UserID == SessionObject.UserId).OrderByDescending(p => p.ID).FirstOrDefault();
                    if (accessUser != null)
                    {
                        var newparam = "watch_new.aspx?AccessID=" + accessUser.ID;
                        db.Dispose();
                        Response.Redirect(newparam, true);
                        return;
                    }
                }
                pnlNewConnection.Visible = true;
                Jsinit += "var USELAN=false;";
                pnlMain.Visible = false;
            }
            else
            {
                // Marks the first server that passes CanConnectServer, whose tree folder renders
                // open; later folders render closed.
                bool bFirst = true;
                ol = ol.OrderBy(p=>p.ComputerName).ToList();
                objSb.Append("[");
                FileManagerTree.Append("<ul id=\"FileManagerTree\" class=\"filetree\">");
                foreach (ObjectList cl in ol)
                {
                    // Servers with no object visible under the mask are left out of both the
                    // object array and the tree.
                    if(CanConnectServer(cl))
                    {
                        objSb.Append("{ section: \"");
                        objSb.Append(HttpUtility.JavaScriptStringEncode(cl.ComputerName));
                        objSb.Append("\", id: ");
                        objSb.Append(cl.Port);
                        objSb.Append(", rowItems: [");
                        FileManagerTree.Append("<li");
                        FileManagerTree.Append(bFirst ? " class=\"open\"" : "  class=\"closed\"");
                        FileManagerTree.Append("><span class=\"folder\">");
                        FileManagerTree.Append(HttpUtility.HtmlEncode(cl.ComputerName));
                        FileManagerTree.Append("</span>");
                        FileManagerTree.Append("<ul>");
                        // Adds this server's rowItems entries and object tree nodes, and appends
                        // its script variables to Jsinit.
                        objSb.Append(FormatConnect(cl, bLanip));
                        // Logs leaves appear only for the user's own servers.
                        if (!_isAccess)
                        {
                            FileManagerTree.Append("<li><span class=\"file\" style=\"cursor:pointer\" onclick=\"filemanager.ShowLogs(");
                            FileManagerTree.Append(cl.Port);
                            FileManagerTree.Append(")\" id=\"fm_logs_");
                            FileManagerTree.Append(cl.Port);
                            FileManagerTree.Append("\">Logs</span></li>");
                        }
                        FileManagerTree.Append("</ul>");
                        FileManagerTree.Append("</li>");
                        objSb.Append("]},");
                        bFirst = false;
                    }
                }
                // Drops the comma after the last section; a length of 1 means only "[" was written
                // because no server passed.
                if (objSb.Length > 1)
                {
                    objSb.Remove(objSb.Length - 1, 1);
                }
                objSb.Append("]");
                FileManagerTree.Append("</ul>");
            }

            //build access list

            if (ol.Count > 1)
            {
                // Counts every live server in ol, including any filtered out by the mask; e.g.
                // three servers give "3 Servers". With a single server, the URL set by
                // FormatConnect stays.
                ServerAddress = ol.Count + " Servers";
            }

            // Lists every grant held by the signed-in user, newest first, whichever account is
            // being viewed.
            var accesses = db.Accesses.Where(p => p.UserID == SessionObject.UserId).OrderByDescending(p=>p.ID).ToList();
            if (accesses.Count > 0)
            {
                foreach (Access a in accesses)
                {
                    ServerList += "<a href=\"watch_new.aspx?AccessID=" + a.ID + "\" ";
                    if (a.ID != aid)
                    {
                        ServerList += "class=\"jq\">" + HttpUtility.HtmlEncode(a.User.Username) + "</a>";
                    }
                    else
                    {
                        ServerList += "class=\"jq active\">" + HttpUtility.HtmlEncode(a.User.Username) + "</a>";
                    }
                }
            }

            JsWatchInit = JsWatchInit.Trim(',');
            Objects = objSb.ToString();
            // objSb stays empty when there were no live servers, so Objects falls back to an empty
            // array.
            if (string.IsNullOrEmpty(Objects))
            {
                Objects = "[]";
            }
            JsPorts = JsPorts.Trim(',');
            // A tab query value takes precedence over the defaultTab cookie.
            if (Request.QueryString["tab"] != null)
            {
                int.TryParse(Request.QueryString["tab"], out Inittab);
            }
            else
            {
                if (Request.Cookies["defaultTab"] != null)
                {
                    int.TryParse(Request.Cookies["defaultTab"].Value, out Inittab);
                }
            }

            db.Dispose();
        }

        /// <summary>
        /// Own servers always pass. For shared access it scans the newline-separated object lines
        /// and returns true at the first non-"OK" line whose seventh comma field passes
        /// CheckAccess. A null list or no match gives false. E.g. "2,5,True,Door,,,front" passes
        /// with mask "front". A line with fewer than seven fields throws IndexOutOfRangeException.
        /// </summary>
        private bool CanConnectServer(ObjectList iol)
        {
            if (!_isAccess)
                return true;
            bool bAccess = false;
            if (iol.ObjectList1 == null)
            {
                return false;
            }
            string[] objects = iol.ObjectList1.Trim('\n').Split('\n');
            foreach (string item in objects)
            {
                if (!string.IsNullOrEmpty(item))
                {
                    string sGroups = "";
                    string[] s = item.Split(',');
                    if (s[0] != "OK")
                    {
                        sGroups = s[6];
                        if (CheckAccess(sGroups))
                        {
                            bAccess = true;
                            break;
                        }
                    }
                }
            }
            return bAccess;
        }

        //items are <objecttype>,<objectid>,<active>,<name>
        private string FormatConnect(ObjectList iol, bool bLanip)
        {
            // Fields used per object line: 0 type, 1 id, 2 active, 3 name, 6 groups, 7 PTZ, 8
            // talk, 9 mic pair id. It parses the lines into ItemConfig values, then renders them
            // as tree nodes and comma-joined rowItems entries.
            var sb = new StringBuilder("");
            // Per-port auth, address and name variables are written before the null check, so they
            // exist even for a server with no items.
            Jsinit += "var port_" + iol.Port + "=\"" + iol.AuthenticationCode + "\";";
            JsPorts += iol.Port + ",";
            bool islan;
            // Also overwrites the page-level ServerAddress, which the camera thumbnail URLs below
            // reuse.
            ServerAddress = Shared.ServerURL(iol, bLanip, Shared.RemoteIP, out islan);
            Jsinit += "var server_" + iol.Port + "=\"" + ServerAddress + "\";";
            Jsinit += "var server_" + iol.Port + "_lan=" + islan.ToString().ToLower() + ";";
            String sName = "port " + iol.Port;
            if (!string.IsNullOrEmpty(iol.ComputerName))
            {
                sName = iol.ComputerName;
            }
            sName = HttpUtility.JavaScriptStringEncode(sName);
            Jsinit += "var name_" + iol.Port + "=\"" + sName + "\";";
            // The caller then emits an empty rowItems array for this server.
            if (iol.ObjectList1 == null)
            {
                return "";
            }

                string[] objects = iol.ObjectList1.Trim('\n').Split('\n');
            
            var lst = new List<ItemConfig>();

            foreach (string item in objects)
            {
                if (!string.IsNullOrEmpty(item))
                {
                    string sGroups = "";
                    string[] s = item.Split(',');
                    // Lines whose first field is "OK" are skipped.
                    if (s[0] != "OK")
                    {
                        int id;
                        // Convert.ToBoolean accepts "True" or "False" in any case and throws
                        // FormatException on other text.
                        bool active = Convert.ToBoolean(s[2]);
                        string name = s[3];
                        sGroups = s[6];
                        bool talk = false;
                        int micpairid = -1;
                        // The mask check runs before the EXCLUDE check, so both must pass for
                        // shared access.
                        if (_isAccess)
                        {
                            if (!CheckAccess(sGroups))
                            {
                                continue;
                            }
                        }

                        if (s.Length >= 9)
                        {
                            talk = Convert.ToBoolean(s[8]);
                        }

                        // Any object whose group text contains EXCLUDE, in any case and even as
                        // part of a longer word, is dropped, including for owners.
                        if (sGroups.IndexOf("EXCLUDE", StringComparison.OrdinalIgnoreCase) != -1)
                        {
                            continue;
                        }

                        //type
                        int type = Convert.ToInt32(s[0]);
                        //id
                        id = Convert.ToInt32(s[1]);
                        int ptz = -1;

                        // PTZ and mic pairing are read only for type 2 objects; all others keep
                        // -1.
                        if (s.Length >= 8 && type == 2)
                        {
                            ptz = Convert.ToInt32(s[7]);
                            if (s.Length >= 10)
                                micpairid = Convert.ToInt32(s[9]);
                        }

                        lst.Add(new ItemConfig(type, id, active, name, sGroups, ptz, talk, micpairid, iol.Port));
                        // E.g. object 5 of type 2 on port 8080 yields var name_8080_2_5.
                        Jsinit += "var name_" + iol.Port + "_" + type + "_" + id + "=\"" + HttpUtility.JavaScriptStringEncode(name) + "\";";
                    }
                }
            }
            //group camera config
            foreach (ItemConfig ic in lst)
            {
                // A type 1 object named as Micpairid by some type 2 object is not listed itself;
                // it only gets a pair variable holding the first such camera's id. E.g. mic 3
                // paired to camera 7 on port 8080 gives var pair_8080_1_3=7;
                if (ic.ObjectType == 1)
                {
                    if (lst.Count(p=>p.ObjectType==2 && p.Micpairid == ic.ObjectId)>0)
                    {
                        var camera = lst.First(p => p.ObjectType == 2 && p.Micpairid == ic.ObjectId);
                        Jsinit += "var pair_" + iol.Port + "_1_" + ic.ObjectId + "=" + camera.ObjectId + ";";
                        continue;
                    }
                }
                // Each remaining object gets a watch key such as "2_7_8080".
                JsWatchInit += "\"" + ic.ObjectType + "_" + ic.ObjectId + "_" + iol.Port + "\",";

                string thumb = "";
                FileManagerTree.Append("<li class=\"closed\"><span class=\"folder\">");
                FileManagerTree.Append(HttpUtility.HtmlEncode(ic.Name));
                FileManagerTree.Append("</span><ul>");
                
                // Type 1 objects get only a Files leaf and a mic icon that follows Active. Every
                // other type gets Files and Grabs leaves.
                if(ic.ObjectType==1) 
                {
                    FileManagerTree.Append("<li><span class=\"file\" style=\"cursor:pointer\" onclick=\"filemanager.ShowFiles(this,");
                    FileManagerTree.Append(ic.ObjectType);
                    FileManagerTree.Append(",");
                    FileManagerTree.Append(ic.ObjectId);
                    FileManagerTree.Append(",");
                    FileManagerTree.Append(iol.Port);
                    FileManagerTree.Append(")\" id=\"fm_");
                    FileManagerTree.Append(ic.ObjectType);
                    FileManagerTree.Append("_");
                    FileManagerTree.Append(ic.ObjectId);
                    FileManagerTree.Append("_");
                    FileManagerTree.Append(iol.Port);

                    FileManagerTree.Append("\">Files</span></li>");
                    thumb = "watchpage/mic_on.png";
                    if (!ic.Active)
                    {
                        thumb = "watchpage/mic_off.png";
                    }
                }
                else//video
                {
                    FileManagerTree.Append(
                        "<li><span class=\"file\" style=\"cursor:pointer\" onclick=\"filemanager.ShowFiles(this,");
                    FileManagerTree.Append(ic.ObjectType);
                    FileManagerTree.Append(",");
                    FileManagerTree.Append(ic.ObjectId);
                    FileManagerTree.Append(",");
                    FileManagerTree.Append(iol.Port);
                    FileManagerTree.Append(")\" id=\"fm_");
                    FileManagerTree.Append(ic.ObjectType);
                    FileManagerTree.Append("_");
                    FileManagerTree.Append(ic.ObjectId);
                    FileManagerTree.Append("_");
                    FileManagerTree.Append(iol.Port);

                    FileManagerTree.Append("\">Files</span></li>");
                    FileManagerTree.Append("<li><span class=\"file\" style=\"cursor:pointer\" onclick=\"filemanager.ShowGrabs(");
                    FileManagerTree.Append(ic.ObjectType);
                    FileManagerTree.Append(",");
                    FileManagerTree.Append(ic.ObjectId);
                    FileManagerTree.Append(",");
                    FileManagerTree.Append(iol.Port);
                    FileManagerTree.Append(")\" id=\"fm_");
                    FileManagerTree.Append(ic.ObjectType);
                    FileManagerTree.Append("_");
                    FileManagerTree.Append(ic.ObjectId);
                    FileManagerTree.Append("_");
                    FileManagerTree.Append(iol.Port);
                    FileManagerTree.Append("_grabs\">Grabs</span></li>");

                    // Only type 2 gets a live-feed thumbnail URL from this server's address and
                    // auth code; other non-1 types keep an empty thumb.
                    if (ic.ObjectType == 2)
                    {
                        thumb = ServerAddress + "livefeed?oid=" + ic.ObjectId + "&thumb=1&auth=" + iol.AuthenticationCode;
                    }
                }
                FileManagerTree.Append("</ul></li>");

                sb.Append("{name: \"");
                sb.Append(HttpUtility.JavaScriptStringEncode(ic.Name));
                sb.Append("\",type: ");
                sb.Append(ic.ObjectType);
                sb.Append(",id: ");
                sb.Append(ic.ObjectId);
                sb.Append(",online: ");
                sb.Append(ic.Active.ToString().ToLower());
                sb.Append(",port: ");
                sb.Append(ic.Port);
                sb.Append(",PTZ: ");
                sb.Append(ic.PTZ);
                sb.Append(",color:\"#fff\",thumbURL:\"");
                sb.Append(thumb);
                sb.Append("\",events: []},");

            }
            // The trailing comma is trimmed; the caller closes the rowItems array.
            return sb.ToString().Trim(',');
        }

        /// <summary>
        /// An empty mask allows everything; null or empty groups are refused. "&amp;comma;" is
        /// turned back into commas, the text is lower-cased and split, and it passes when any
        /// non-blank trimmed entry equals a mask entry. E.g. "Front&amp;comma; Yard" with mask
        /// "yard" becomes "front, yard" and matches.
        /// </summary>
        private bool CheckAccess(string groups)
        {
            if (_accessMask.Count == 0)
                return true;
            bool bAccess = false;
            if (!string.IsNullOrEmpty(groups))
            {
               groups = groups.Replace("&comma;", ",");
                //do mask
                bAccess = groups.ToLower().Trim().Split(',').Where(s => s.Trim() != "").Any(s => _accessMask.Contains(s.Trim()));
            }
            return bAccess;
        }

        /// <summary>
        /// Read-only per-object values parsed from one object line, carried from the parse loop to
        /// the render loop in FormatConnect.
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

            public ItemConfig(int objectType, int objectId, bool active, string name, string groups, int ptz, bool talk, int micpairid, int port)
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
    }
}
