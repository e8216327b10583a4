/*
 * Prepares a clip player for one of the signed-in user's servers. From servers connected within
 * the last ten minutes, it picks the one matching the port query value, falling back to the most
 * recently connected. It exposes that server's base URL and auth code to the page. When an fn
 * value is given, Videourl targets that server's loadclip.mp4 endpoint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using iSpyCentralDA;

namespace iSpyCentral
{
    public partial class MediaViewer : System.Web.UI.Page
    {
        public string Videourl = "";
        public string ServerUrl = "";
        public string Auth = "";
        public string Warning = "";
        protected void Page_Load(object sender, EventArgs e)
        {
            int port;
            Response.Cache.SetExpires(DateTime.UtcNow.AddMinutes(-1));
            Response.Cache.SetCacheability(HttpCacheability.NoCache);
            if (SessionObject.UserId == -1)
            {
                Response.Redirect("login.aspx" + Shared.ReturnTo(HttpContext.Current), true);
            }

            // A missing or non-numeric port leaves 0, and the most recent server is used unless
            // one has that port.
            int.TryParse(Request.QueryString["port"], out port);

            List<ObjectList> ol = Shared.ObjectLists.Where(p => p.UserID == SessionObject.UserId && p.IsConnected && p.LastConnected > Shared.CurrentDate.AddMinutes(-10)).OrderByDescending(p => p.LastConnected).ToList();
            ObjectList iol = ol.FirstOrDefault(p => p.Port == port);
            if (iol == null)
                iol = ol.FirstOrDefault();

            // Shown by default and hidden once a server is found; with none, the scroller is
            // hidden too.
            pnlNewConnection.Visible = true;




            if (iol != null)
            {
                pnlNewConnection.Visible = false;
                bool bLan = true;

                // LAN addresses are used unless the uselanip cookie reads "false", in any case.
                if (Request.Cookies["uselanip"] != null && Request.Cookies["uselanip"].Value.ToLower()=="false")
                {
                    bLan = false;
                }

                bool lan;
                ServerUrl = Shared.ServerURL(iol, bLan, Shared.RemoteIP, out lan);
                Auth = iol.AuthenticationCode.ToString();
                
                if(Request.QueryString["fn"]!=null)
                {
                    // Built only when fn is present; oid, ot and fn come from this page's query
                    // string and auth from the chosen server.
                    Videourl = ServerUrl + "loadclip.mp4?" +
                               HttpUtility.UrlEncode("oid=" + Request.QueryString["oid"] + "&ot=" +
                                                     Request.QueryString["ot"] + "&fn=" + Request.QueryString["fn"] +
                                                     "&auth=" + Auth);
                }
            }
            else
            {
                phScroller.Visible = false;
            }
        }
    }
}
