/*
 * Builds two HTML tables for the signed-in user: the access grants they have given to others, with
 * read-only, mask, resend and delete controls, and the grants whose UserID is theirs, each linking
 * to a timeline view. A removeaccess task in the query string is applied before the lists are
 * read, so a deleted grant is already gone from the same response. One data context serves the
 * whole request and is disposed at the end.
 */
using System;
using System.Data.Objects;
using System.Linq;
using System.Web;
using System.Web.UI;
using iSpyCentralDA;

namespace iSpyCentral.admin
{
    public class AccessControl : Page
    {
        public string AccessList = "";
        public string AccessList2 = "";
        public string ids = "";
        protected void Page_Load(object sender, EventArgs e)
        {
            if (SessionObject.UserId == -1)
            {
                Response.Redirect("/login.aspx" + Shared.ReturnTo(HttpContext.Current), true);
            }

            var db = new dbEntities(Shared.ConnStr);
            if (Request.QueryString["task"] != null)
            {
                string task = Request.QueryString["task"].ToLower();
                int accessId;
                switch (task)
                {
                    case "removeaccess":
                        // A missing AccessID converts to 0 and matches no row; a non-numeric one
                        // throws a FormatException.
                        accessId = Convert.ToInt32(Request.QueryString["AccessID"]);
                        // Matching on FromUserID as well means a user can only delete grants they
                        // created; any other id is ignored without a message.
                        Access a1 = db.Accesses.SingleOrDefault(p => p.ID == accessId && p.FromUserID == SessionObject.UserId);
                        if (a1 != null)
                        {
                            db.DeleteObject(a1);
                            db.SaveChanges();
                        }
                        break;
                }
            }
            foreach (Access a in db.Accesses.Where(p => p.FromUserID == SessionObject.UserId).OrderBy(p => p.ID).ToList())
            {
                // Control ids embed the grant ID, such as chkAccess12 and txtAccessMask12, so each
                // row's inputs have distinct ids.
                AccessList += "<tr><td>" + HttpUtility.HtmlEncode(a.EmailAddress) + "</td><td><input type=\"checkbox\" id=\"chkAccess" + a.ID+"\"";
                if (a.ReadOnly)
                {
                    AccessList += " checked=\"checked\"";
                }
                AccessList += "/></td>";
                AccessList += "<td><input type=\"text\" id=\"txtAccessMask"+a.ID+"\" value=\""+HttpUtility.HtmlEncode(a.AccessMask)+"\" maxlength=\"100\"/></td>";
                AccessList += "<td><a href=\"javascript:SendLink(" + a.ID + ")\">Resend</a> | ";
                AccessList += "<a href=\"javascript:DenyAccess(" + a.ID + ")\">Delete</a></td></tr>";
                AccessList += "<tr><td colspan=\"5\">Accept URL: <a href=\"config.aspx?ident=URL\">" + Shared.Content("URL") + "</a>/accept_invite.aspx?ident=" + a.Ident + "</td></tr>";
                // ids collects the grant IDs in row order, for example "3,7,", and the trailing
                // comma is trimmed after the loop to give "3,7".
                ids += a.ID + ",";
            }

            if (AccessList != "")
            {
                // The table wrapper is added only when at least one row exists, so the field stays
                // empty otherwise.
                AccessList = "<table id=\"tblAccess\"><tr><th>Person</th><th>Read Only</th><th>Access Mask</th></tr>"+AccessList+"</table>";
            }
            ids = ids.Trim(',');

            foreach (Access a in db.Accesses.Where(p => p.UserID == SessionObject.UserId).OrderBy(p => p.ID).ToList())
            {
                AccessList2 += "<tr><td>" + HttpUtility.HtmlEncode(a.User.EmailAddress) + "</td><td><a href=\"/monitor/timeline/?accessID=" + a.ID + "\">View</a></td></tr>";               
            }

            if (AccessList2 != "")
            {
                AccessList2 = "<p><table id=\"tblAccess2\"><tr><th>Person</th><th>Link</th></tr>" + AccessList2 + "</table></p>";
            }

            db.Dispose();
        }

    }
}
