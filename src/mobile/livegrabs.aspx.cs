/*
 * Mobile page that shows live snapshot images for every enabled type-2 object across the account's
 * recently connected servers, one collapsible block per server. Page_Load resolves the account:
 * the user's own, or a sharing user's through an Access row, whose AccessMask group names are
 * loaded into _accessMask. CanConnectServer and FormatImage both filter objects through
 * CheckAccess against that mask. Image HTML accumulates in list. ServerAddress ends up holding a
 * server URL or "Multiple Servers".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using iSpyCentral;
using iSpyCentralDA;

namespace iSpyCentral.mobile
{
    public partial class Livegrabs : Page
    {
        public int AccessID;
        public int iVersion = 1;
        public string ServerAddress = "", list = "";
        public string backlink = "overview.aspx";
        /// <summary>
        /// Lower-cased, trimmed group names from the access grant; an empty list means no group
        /// restriction.
        /// </summary>
        private readonly List<string> _accessMask = new List<string>();
        /// <summary>
        /// True only when an Access row owned by the current user was found; it gates group
        /// filtering.
        /// </summary>
        private bool _isAccess;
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
                    var a = db.Accesses.SingleOrDefault(p => p.ID == AccessID && p.UserID == SessionObject.UserId);
                    if (a != null)
                    {
                        userid = a.FromUserID;
                        if (!string.IsNullOrEmpty(a.AccessMask))
                        {
                            // Example: AccessMask " Front, ,Back" becomes ["front", "back"]; blank
                            // entries are dropped.
                            foreach (var g in a.AccessMask.ToLower().Trim().Split(','))
                            {
                                if (g.Trim() != "") _accessMask.Add(g.Trim());
                            }
                        }
                        _isAccess = true;
                    }
                    backlink = "access.aspx?AccessID=" + AccessID;
                }

                User u = Shared.UserGet(userid);
                if (u.UserID == SessionObject.UserId)
                {
                    SessionObject.AlertsSent = u.AlertsSent;
                    SessionObject.SmsCredits = u.SMSCredits;
                }

                // Live servers are those flagged connected and seen in the last ten minutes,
                // newest ID first.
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
                if (servers.Count == 0)
                {
                    pnlNewConnection.Visible = true;
                }
                else
                {
                    var bLanip = true;
                    // The LAN address is used unless the uselanip cookie is "false", compared
                    // case-insensitively.
                    if (Request.Cookies["uselanip"] != null)
                    {
                        if (Request.Cookies["uselanip"].Value.ToLower() == "false") bLanip = false;
                    }
                    foreach (var iol in servers)
                    {
                        if (CanConnectServer(iol))
                            list += FormatImage(iol, bLanip);
                    }
                }
                // With several servers, the per-server URL that FormatImage set is replaced by a
                // label.
                if (servers.Count > 1)
                    ServerAddress = "Multiple Servers";
            }
        }

        /// <summary>
        /// Builds one collapsible block titled with the HTML-encoded computer name. Records use
        /// field 0 for type, 1 for id, 2 for the enabled flag, 3 for the name and, when present, 6
        /// for groups. ServerAddress is overwritten with this server's URL on every call.
        /// </summary>
        private string FormatImage(ObjectList iol, Boolean bLanip)
        {
            string f = "";
            f += "<div data-role=\"collapsible\" data-collapsed=\"false\" data-ajax=\"false\"><h3>" + HttpUtility.HtmlEncode(iol.ComputerName) + "</h3>";
            bool bLan;
            ServerAddress = Shared.ServerURL(iol, bLanip, Shared.RemoteIP, out bLan);

            var lines = iol.ObjectList1.Trim('\n').Split('\n');
            var r = new Random();

            foreach (var line in lines)
            {
                var args = line.Split(',');
                if (args[0] != "OK")
                {
                    var isEnabled = Convert.ToBoolean(args[2]);
                    var sObjName = Shared.Shorten(args[3], 35);
                    var oid = Convert.ToInt32(args[1]);
                    string objGroups;
                    if (args.Length >= 7)
                    {
                        objGroups = args[6];
                        // Under an access grant, the object must share a group with the mask.
                        // Objects whose groups contain "EXCLUDE" in any case are skipped. Records
                        // without a groups field pass only when the mask is empty.
                        if (_isAccess && !CheckAccess(objGroups)) continue;
                        if (objGroups.IndexOf("EXCLUDE", StringComparison.OrdinalIgnoreCase) != -1) continue;
                    }
                    else if (_isAccess && !CheckAccess("")) continue;
                    switch (args[0])
                    {
                        case "2":
                            {
                                if (isEnabled)
                                {
                                    // The default thumbnail is 280x210; user agents naming iPad
                                    // but not iPhone get 560x420.
                                    string size = "280x210", wh = "width:280px;height:210px;";
                                    if (HttpContext.Current.Request.UserAgent != null)
                                    {
                                        var ua = HttpContext.Current.Request.UserAgent.ToLower();
                                        if (!ua.Contains("iphone") && ua.Contains("ipad"))
                                        {
                                            size = "560x420";
                                            wh = "width:560px;height:420px;";
                                        }
                                    }
                                    // The random r value gives each image URL a different query
                                    // string on every page build.
                                    string url = "watchlive.aspx?port=" + iol.Port + "&id=" + oid + "&otid=2&back=livegrabs",
                                           img = "" + ServerAddress + "livefeed?oid=" + oid + "&size=" + size + "&auth=" +
                                                 iol.AuthenticationCode + "&r=" + r.Next();
                                    if (AccessID > 0) url += "&AccessID=" + AccessID;
                                    f += "<h4>" + HttpUtility.HtmlEncode(sObjName) + "</h4>";
                                    f += "<a href=\"" + url + "\">";
                                    f += "<img src=\"" + img + "\" style=\"" + wh + "\"/>";
                                    f += "</a>";
                                }
                                break;
                            }
                    }
                }
            }
            return f + "</div>";
        }

        private bool CheckAccess(string groups)
        {
            // An empty mask allows every object.
            if (_accessMask.Count == 0) return true;
            var show = false;
            if (!string.IsNullOrEmpty(groups))
            {
                // Object groups encode commas as "&comma;". For example, mask ["back"] with groups
                // "Back&comma;Garage" splits into "back" and "garage" and matches. No groups with
                // a non-empty mask gives false.
                groups = groups.Replace("&comma;", ",");
                var objectGroup = groups.ToLower().Trim().Split(',').Where(s => s.Trim() != "");
                show = objectGroup.Any(s => _accessMask.Contains(s.Trim()));
            }
            return show;
        }

        private bool CanConnectServer(ObjectList iol)
        {
            // Without an access grant every server is shown. Otherwise a server qualifies once any
            // non-empty, non-OK line passes CheckAccess; the EXCLUDE test is not applied here.
            if (!_isAccess) return true;
            var canConnect = false;
            var lines = iol.ObjectList1.Trim('\n').Split('\n');
            foreach (var line in lines)
            {
                if (!string.IsNullOrEmpty(line))
                {
                    var args = line.Split(',');
                    if (args[0] != "OK")
                    {
                        var objGroups = args.Length >= 7 ? args[6] : "";
                        if (CheckAccess(objGroups))
                        {
                            canConnect = true;
                            break;
                        }
                    }
                }
            }
            return canConnect;
        }
    }
}
