/*
 * Shows the servers that reported in within the last ten minutes, newest first, as HTML rows, and
 * a summary of how many licensed connection slots are in use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using iSpyCentralDA;

namespace iSpyCentral.admin
{
    public class Connections : Page
    {
        public string connList = "";
        public string connListLPR = "";
        public string summary = "";
        public string summaryLPR = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            if (SessionObject.UserId == -1)
            {
                Response.Redirect("../login.aspx" + Shared.ReturnTo(HttpContext.Current), true);
            }
            var db = new dbEntities(Shared.ConnStr);
            DateTime now = Shared.CurrentDate;
            var dtRef = now.AddMinutes(-10);
            List<ObjectList> connected = db.ObjectLists.Where(p => p.LastConnected > dtRef).OrderByDescending(p => p.LastConnected).ToList();
            bool good = true;
            var i = 0;
            foreach (ObjectList o in connected)
            {
                // Once Shared.MaxServers rows have been written, good stays false, so every older
                // connection is marked as blocked; with MaxServers 2 and three connections, only
                // the third row is blocked.
                if (i >= Shared.MaxServers)
                {
                    good = false;
                }
                connList += "<tr";
                if (!good)
                {
                    connList += " title=\"inaccessible - insufficient licenses\" class=\"blocked\"";
                }
                // LastConnected is shifted by the owning user's TimeZone value in hours before
                // formatting.
                connList += "><td>"+o.IPAddress + "</td><td>" + o.Port + "</td><td>" + o.LastConnected.AddHours(o.User.TimeZone).ToLongTimeString() + "</td><td>" + HttpUtility.HtmlEncode(o.ComputerName) + "</td><td>" + HttpUtility.HtmlEncode(o.User.Username) + "</td></tr>";
                i++;
            }

            var j = connected.Count;
            // The count is capped at the limit, so three connections against two slots reads as 2
            // of 2.
            if (j > Shared.MaxServers)
            {
                j = Shared.MaxServers;
            }

            summary += "You are using " + j + " of " + Shared.MaxServers + " available connections.";
            
            db.Dispose();
        }

    }
}
