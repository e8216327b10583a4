/*
 * Builds the watch page for a signed-in user. It decides whose servers to show: the user's own
 * account, or another account shared through an Access grant. It loads that account's recently
 * connected servers and turns each server's stored object list into a JavaScript array (Objects),
 * JavaScript variable declarations (Jsinit, JsPorts, JsWatchInit) and an HTML file-manager tree
 * for the markup to embed. Page_Load sets _isAccess and _accessMask first, because
 * CanConnectServer, FormatConnect and CheckAccess all read them. FormatConnect also appends to
 * Jsinit, JsPorts, JsWatchInit and FileManagerTree, so it runs between the tree's opening and
 * closing tags.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using iSpyCentral.Properties;
using iSpyCentralDA;
using System.Collections.Generic;

namespace iSpyCentral
{
    public class WatchPop : Page
    {
        #region Properties

        protected Panel pnlNewConnection;
        protected Panel pnlMain;

        public string ServerList = "";
        public string Jsinit = "";
        public string JsPorts = "";
        public string JsWatchInit = "";
        public string RestrictIPAddress = "";
        /// <summary>
        /// Tab to open: a tab query value wins over the defaultTab cookie, and TryParse leaves 0
        /// when a value does not parse.
        /// </summary>
        public int Inittab;
        public string Version = "";
        /// <summary>
        /// Stays "[]" when no server is connected.
        /// </summary>
        public string Objects = "[]";
        public string Groups = "";
        /// <summary>
        /// Gets ?AccessID= appended when a shared account is shown.
        /// </summary>
        public string Poplink = "watch_new.aspx";
        public string ServerAddress = "";
        public string Warning = "";
        public StringBuilder FileManagerTree = new StringBuilder("");
        public string Warnings = "";
        /// <summary>
        /// True only when the AccessID matched a grant to the signed-in user; it switches on
        /// filtering and read-only behaviour.
        /// </summary>
        private bool _isAccess;

        #endregion

        protected void Page_Load(object sender, EventArgs e)
        {
            if (SessionObject.UserId == -1)
            {
                Response.Redirect("/login.aspx" + Shared.ReturnTo(HttpContext.Current), true);
                return;
            }
            Version = "1";

            // Sets an expiry in the past and no-cache, so the browser refetches the server list
            // instead of reusing a copy.
            Response.Cache.SetExpires(DateTime.UtcNow.AddMinutes(-1));
            Response.Cache.SetCacheability(HttpCacheability.NoCache);

            using (var c = new dbEntities(Shared.ConnStr))
            {
                bool readOnly = false;
                int sessionUserID = SessionObject.UserId;
                var accessId = 0;
                if (Request.QueryString["AccessID"] != null)
                {
                    accessId = Convert.ToInt32(Request.QueryString["AccessID"]);
                    // The grant must belong to the signed-in user. An AccessID for anyone else
                    // gives null, and the page falls back to the user's own account.
                    Access access = c.Accesses.SingleOrDefault(p => p.ID == accessId && p.UserID == SessionObject.UserId);
                    if (access != null)
                    {
                        // From here the granting account's servers are shown instead of the
                        // viewer's.
                        sessionUserID = access.FromUserID;
                        readOnly = access.ReadOnly;

                        if (!string.IsNullOrEmpty(access.AccessMask))
                        {
                            // The mask is lowercased and split on commas. For example, "Home,
                            // Yard" gives _accessMask [home, yard] and Groups
                            // "\"home\",\"yard\",", and the trailing comma is trimmed further
                            // down.
                            foreach (string group in access.AccessMask.ToLower().Trim().Split(new[] { ',' }))
                            {
                                string cleanedgroup = group.Trim();
                                if (!string.IsNullOrEmpty(cleanedgroup))
                                {
                                    _accessMask.Add(cleanedgroup);
                                    Groups += "\"" + HttpUtility.JavaScriptStringEncode(cleanedgroup) + "\",";
                                }
                            }
                        }
                        _isAccess = true;

                        Poplink += "?AccessID=" + accessId;
                    }
                }
                
                User user = Shared.UserGet(sessionUserID);
                // Alert and SMS counts are copied into the session only when the user's own
                // account is shown, so a shared account's figures never replace them.
                if (user.UserID == SessionObject.UserId)
                {
                    SessionObject.AlertsSent = user.AlertsSent;
                    SessionObject.SmsCredits = user.SMSCredits;
                }

                Groups = Groups.Trim(new[] {','});
                Jsinit += "var READONLY=" + readOnly.ToString().ToLower() + ";";
                Jsinit += "var ISACCESS=" + _isAccess.ToString().ToLower() + ";";

                DateTime dtRef = Shared.CurrentDate.AddMinutes(-10);

                // Only servers flagged connected and seen in the last ten minutes are kept, newest
                // first.
                List<ObjectList> lstServers =
                    Shared.ObjectLists.Where(p => p.UserID == user.UserID && p.IsConnected && p.LastConnected > dtRef).
                        OrderByDescending(p => p.LastConnected).
                        ToList();

                var sbServer = new StringBuilder("");
                if (lstServers.Count == 0)
                {
                    // no server connected: if the user has been granted access to another account, go there instead
                    if (Request.QueryString["AccessID"] == null)
                    {
                        // With no live server and no AccessID, the newest grant the user holds is
                        // opened instead. The context is disposed before the redirect ends the
                        // request.
                        var newaccess =
                            c.Accesses.Where(p => p.UserID == SessionObject.UserId).OrderByDescending(
                                p => p.ID).
                                FirstOrDefault();

                        if (newaccess != null)
                        {
                            string redirect = "watch_pop.aspx?AccessID=" + newaccess.ID;
                            c.Dispose();
                            Response.Redirect(redirect, true);
                            return;
                        }
                    }
                    pnlNewConnection.Visible = true;

                    Jsinit += "var USELAN=false;";
                    // show the add a server view

                    pnlMain.Visible = false;
                }
                else
                {
                    // display GUIs from all active connections

                    var uselanip = true;
                    // Only a cookie value of "false" (any case) turns this off. The flag reaches
                    // Shared.ServerURL through FormatConnect.
                    if (Request.Cookies["uselanip"] != null && Request.Cookies["uselanip"].Value.ToLower() == "false")
                        uselanip = false;

                    sbServer.Append("[");

                    FileManagerTree.Append("<ul id=\"FileManagerTree\" class=\"filetree\">");
                    var serverIndex = 0;
                    foreach (ObjectList serv in lstServers)
                    {
                        // Servers with no object the access mask allows are left out entirely,
                        // with no tree node or array entry.
                        if (!CanConnectServer(serv))
                            continue;
                        sbServer.Append("{ section: \"");
                        sbServer.Append(HttpUtility.JavaScriptStringEncode(serv.ComputerName));
                        sbServer.Append("\", id: ");
                        sbServer.Append(serv.Port);
                        sbServer.Append(", rowItems: [");

                        FileManagerTree.Append("<li");
                        // serverIndex counts only servers that were emitted, so the first shown
                        // server opens expanded.
                        if (serverIndex == 0)
                            FileManagerTree.Append(" class=\"open\"");
                        else
                            FileManagerTree.Append("  class=\"closed\"");
                        FileManagerTree.Append("><span class=\"folder\">");
                        FileManagerTree.Append(HttpUtility.HtmlEncode(serv.ComputerName));
                        FileManagerTree.Append("</span>");
                        FileManagerTree.Append("<ul>");
                        // ReSharper disable PossibleNullReferenceException
                        sbServer.Append(FormatConnect(serv, uselanip));
                        // ReSharper restore PossibleNullReferenceException
                        if (!_isAccess)
                        {
                            FileManagerTree.Append("<li><span class=\"file\" style=\"cursor:pointer\" onclick=\"filemanager.ShowLogs(");
                            FileManagerTree.Append(serv.Port);
                            FileManagerTree.Append(")\" id=\"fm_logs_");
                            FileManagerTree.Append(serv.Port);
                            FileManagerTree.Append("\">Logs</span></li>");
                        }
                        FileManagerTree.Append("</ul>");
                        FileManagerTree.Append("</li>");

                        sbServer.Append("]},");
                        serverIndex++;
                    }
                    // Drops the trailing comma after the last server. If every server was skipped,
                    // only "[" is present and nothing is removed, giving "[]".
                    if (sbServer.Length > 1)
                        sbServer.Remove(sbServer.Length - 1, 1);


                    sbServer.Append("]");

                    FileManagerTree.Append("</ul>");
                }


                // Counts all fetched servers, including ones CanConnectServer skipped. With a
                // single server, ServerAddress keeps the URL FormatConnect computed.
                if (lstServers.Count > 1)
                {
                    ServerAddress = lstServers.Count + " Servers";
                }

                List<Access> lstAccess =
                    c.Accesses.Where(p => p.UserID == SessionObject.UserId).OrderByDescending(
                        p => p.ID)
                        .ToList();

                if (lstAccess.Count > 0)
                {
                    foreach (Access a in lstAccess)
                    {
                        // Adds one link per grant the user holds; the grant being viewed gets the
                        // extra active class.
                        ServerList += "<a href=\"watch_pop.aspx?AccessID=" + a.ID + "\" ";
                        if (a.ID != accessId)
                            ServerList += "class=\"jq\">" + HttpUtility.HtmlEncode(a.User.Username) + "</a>";
                        else
                            ServerList += "class=\"jq active\">" + HttpUtility.HtmlEncode(a.User.Username) + "</a>";
                    }
                }

                JsWatchInit = JsWatchInit.Trim(new[] { ',' });

                Objects = sbServer.ToString();
                // sbServer is still empty when no server was connected.
                if (string.IsNullOrEmpty(Objects))
                    Objects = "[]";
                JsPorts = JsPorts.Trim(new[] {','});

                if (Request.QueryString["tab"] != null)
                {
                    // Returning here skips the cookie, so the query value takes priority.
                    Int32.TryParse(Request.QueryString["tab"], out Inittab);
                    return;
                }


                // ReSharper disable ConditionIsAlwaysTrueOrFalse
                if (Request.Cookies["defaultTab"] != null)
                    // ReSharper restore ConditionIsAlwaysTrueOrFalse
                    // ReSharper disable ConditionIsAlwaysTrueOrFalse
                    Int32.TryParse(Request.Cookies["defaultTab"].Value, out Inittab);
                // ReSharper restore ConditionIsAlwaysTrueOrFalse
            }
        }

        #region Access

        /// <summary>
        /// Lowercased, trimmed group names from the grant; empty means no group restriction.
        /// </summary>
        private readonly List<string> _accessMask = new List<string>();

        /// <summary>
        /// Own accounts always pass. For a shared account, the server passes if at least one non-OK
        /// line's group field passes CheckAccess; a null object list fails.
        /// </summary>
        private bool CanConnectServer(ObjectList iol)
        {
            if (!_isAccess)
                return true;

            bool canConnect = false;
            string objectList = iol.ObjectList1;
            if (objectList == null)
                return false;
            // The object list is newline-separated lines of comma-separated fields. Field 0 is the
            // type and field 6 is the group list.
            string[] lines = objectList.Trim(new[] {'\n'}).Split(new[] {'\n'});
            foreach (string s in lines)
            {
                if (!string.IsNullOrEmpty(s))
                {
                    string[] sections = s.Split(new[] {','});

                    string type = sections[0];
                    if (type == "OK") continue;

                    string groups = sections[6];
                    if (CheckAccess(groups))
                    {
                        canConnect = true;
                        break;
                    }
                }
            }
            return canConnect;
        }

        /// <summary>
        /// Emits per-server JavaScript variables keyed by port: the auth code, server URL, LAN flag
        /// and name. It then parses the object list into ItemConfig entries and returns their
        /// object literals joined by commas, appending file-tree nodes and watch ids along the way.
        /// </summary>
        private string FormatConnect(ObjectList iol, bool bLanip)
        {
            var sb = new StringBuilder("");
            Jsinit += "var port_" + iol.Port + "=\"" + iol.AuthenticationCode + "\";";
            JsPorts += iol.Port + ",";
            bool bLAN;
            // Overwritten on every call, so after the loop it holds the last server's URL.
            ServerAddress = Shared.ServerURL(iol, bLanip, Shared.RemoteIP, out bLAN);
            Jsinit += "var server_" + iol.Port + "=\"" + ServerAddress + "\";";
            Jsinit += "var server_" + iol.Port + "_lan=" + bLAN.ToString().ToLower() + ";";
            string compname = "port " + iol.Port;
            if (!string.IsNullOrEmpty(iol.ComputerName))
            {
                compname = iol.ComputerName;
            }
            // Falls back to "port N" when the server has no computer name.
            compname = HttpUtility.JavaScriptStringEncode(compname);
            Jsinit += "var name_" + iol.Port + "=\"" + compname + "\";";
            if (iol.ObjectList1 == null)
                return "";
            string[] objectarray = iol.ObjectList1.Trim(new[] { '\n' }).Split(new[] { '\n' });
            var configs = new List<ItemConfig>();
            foreach (string ob in objectarray)
            {
                if (!string.IsNullOrEmpty(ob))
                {
                    string[] sections = ob.Split(new[] { ',' });

                    string type = sections[0];
                    if (type == "OK") continue;

                    bool pairActive = false;
                    // Field map: 0 type, 1 id, 2 active, 3 name, 6 groups, 7 PTZ, 8 stored as
                    // Talk, 9 paired microphone id. For example, "2,5,True,Front,,,home,1,False,3"
                    // is camera 5, active, in group home, with PTZ 1 and paired microphone 3.
                    bool active = Convert.ToBoolean(sections[2]);
                    string name = sections[3];
                    string groups = sections[6];
                    int micpairid = -1;
                    // On a shared account, objects outside the access mask are dropped before
                    // anything is emitted.
                    if (_isAccess && !CheckAccess(groups))
                        continue;

                    if (sections.Length >= 9)
                        pairActive = Convert.ToBoolean(sections[8]);


                    // Any group text containing EXCLUDE, in any case, hides the object, even on
                    // the user's own account.
                    if (groups.IndexOf("EXCLUDE", StringComparison.OrdinalIgnoreCase) != -1)
                        continue;

                    var objectType = Convert.ToInt32(sections[0]);
                    var objectId = Convert.ToInt32(sections[1]);
                    var ptz = -1;
                    // PTZ and the microphone pairing are read only for type 2 entries; other types
                    // keep -1.
                    if (sections.Length >= 8 && objectType == 2)
                    {
                        ptz = Convert.ToInt32(sections[7]);
                        if (sections.Length >= 10)
                            micpairid = Convert.ToInt32(sections[9]);
                    }

                    configs.Add(new ItemConfig(objectType, objectId, active, name, groups, ptz, pairActive, micpairid, iol.Port));

                    Jsinit += "var name_" + iol.Port + "_" + objectType + "_" + objectId + "=\"" +
                              HttpUtility.JavaScriptStringEncode(name) + "\";";
                }
            }
            foreach (ItemConfig cfg in configs)
            {
                // if a camera is paired with this microphone, record the pairing and don't list the microphone separately
                if (cfg.ObjectType == 1 && configs.Count(p => p.ObjectType == 2 && p.Micpairid == cfg.ObjectId) > 0)
                {
                    ItemConfig camera =
                        configs.First(p => p.ObjectType == 2 && p.Micpairid == cfg.ObjectId);
                    Jsinit += "var pair_" + iol.Port + "_1_" + cfg.ObjectId + "=" + camera.ObjectId + ";";
                }
                else
                {
                    // Adds a "type_id_port" id, such as "2_5_8080", to the watch list; the
                    // trailing comma is trimmed in Page_Load.
                    JsWatchInit += "\"" + cfg.ObjectType + "_" + cfg.ObjectId + "_" + iol.Port + "\",";
                    string thumbURL = "";
                    FileManagerTree.Append("<li class=\"closed\"><span class=\"folder\">");
                    FileManagerTree.Append(HttpUtility.HtmlEncode(cfg.Name));
                    FileManagerTree.Append("</span><ul>");
                    if (cfg.ObjectType == 1)
                    { // microphone
                        
                        FileManagerTree.Append("<li><span class=\"file\" style=\"cursor:pointer\" onclick=\"filemanager.ShowFiles(this,");
                        FileManagerTree.Append(cfg.ObjectType);
                        FileManagerTree.Append(",");
                        FileManagerTree.Append(cfg.ObjectId);
                        FileManagerTree.Append(",");
                        FileManagerTree.Append(iol.Port);
                        FileManagerTree.Append(")\" id=\"fm_");
                        FileManagerTree.Append(cfg.ObjectType);
                        FileManagerTree.Append("_");
                        FileManagerTree.Append(cfg.ObjectId);
                        FileManagerTree.Append("_");
                        FileManagerTree.Append(iol.Port);
                        FileManagerTree.Append("\">Files</span></li>");

                        // Microphones show a fixed on or off icon chosen by Active.
                        thumbURL = "watchpage/mic_on.png";
                        if (!cfg.Active)
                            thumbURL = "watchpage/mic_off.png";
                    }
                    else
                    { // camera
                        FileManagerTree.Append("<li><span class=\"file\" style=\"cursor:pointer\" onclick=\"filemanager.ShowFiles(this,");
                        FileManagerTree.Append(cfg.ObjectType);
                        FileManagerTree.Append(",");
                        FileManagerTree.Append(cfg.ObjectId);
                        FileManagerTree.Append(",");
                        FileManagerTree.Append(iol.Port);
                        FileManagerTree.Append(")\" id=\"fm_");
                        FileManagerTree.Append(cfg.ObjectType);
                        FileManagerTree.Append("_");
                        FileManagerTree.Append(cfg.ObjectId);
                        FileManagerTree.Append("_");
                        FileManagerTree.Append(iol.Port);
                        FileManagerTree.Append("\">Files</span></li>");

                        FileManagerTree.Append("<li><span class=\"file\" style=\"cursor:pointer\" onclick=\"filemanager.ShowGrabs(");
                        FileManagerTree.Append(cfg.ObjectType);
                        FileManagerTree.Append(",");
                        FileManagerTree.Append(cfg.ObjectId);
                        FileManagerTree.Append(",");
                        FileManagerTree.Append(iol.Port);
                        FileManagerTree.Append(")\" id=\"fm_");
                        FileManagerTree.Append(cfg.ObjectType);
                        FileManagerTree.Append("_");
                        FileManagerTree.Append(cfg.ObjectId);
                        FileManagerTree.Append("_");
                        FileManagerTree.Append(iol.Port);
                        FileManagerTree.Append("_grabs\">Grabs</span></li>");

                        // Only type 2 gets a live thumbnail URL built from the server address and
                        // auth code; other non-microphone types keep an empty thumbURL.
                        if (cfg.ObjectType == 2)
                            thumbURL = ServerAddress + "livefeed?oid=" + cfg.ObjectId + "&thumb=1&auth=" +
                                       iol.AuthenticationCode;
                    }
                    FileManagerTree.Append("</ul></li>");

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
                    sb.Append(thumbURL);
                    sb.Append("\",events: []},");
                }
            }

            // Removes the trailing comma after the last literal; the result is empty when nothing
            // is listed.
            return sb.ToString().Trim(new[] {','});
        }

        /// <summary>
        /// Read-only record of one parsed object line, used to find camera and microphone pairs
        /// before output.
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

            public ItemConfig(int objectType, int objectId, bool active, string name, string groups, int ptz, bool talk,int micpairid,int port)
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

        /// <summary>
        /// An empty mask allows everything. Otherwise a blank group field is refused, and any
        /// trimmed, lowercased group in the mask allows access. For example, with mask [home,
        /// yard], "Garage,Home" passes.
        /// </summary>
        private bool CheckAccess(string groups)
        {
            if (_accessMask.Count == 0)
                return true;
            bool canAccess = false;
            if (!String.IsNullOrWhiteSpace(groups))
            {
                // Commas written as &comma; inside the group field become separators here, because
                // the line itself was already split on literal commas.
                groups = groups.Replace("&comma;", ",");
                canAccess = groups.ToLower().Trim().Split(new[] { ',' }).Where(s => s.Trim() != "").Any(s => _accessMask.Contains(s.Trim()));
            }
            return canAccess;
        }

        #endregion
    }
}
