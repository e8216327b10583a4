/*
 * Lets a signed-in user claim an access invitation: a GUID from the ident query value selects one
 * Accesses row, which is claimed by writing the current user's ID into its empty UserID. sOut acts
 * as the error flag, because each later check runs only while it is still empty. Any text left in
 * it is written raw to the response instead of redirecting to watch_new.aspx.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Linq;

namespace iSpyCentral
{
    public partial class AcceptInvite : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            string ident = Request.QueryString["ident"];
            string sOut = "";
            Guid g;
            if (!Guid.TryParse(ident, out g))
                sOut = "Link invalid - copy and paste from your email client instead.";
            // A UserId of -1 is treated as not signed in, and Redirect with true ends the request,
            // so no database work happens for anonymous visitors.
            if (SessionObject.UserId == -1)
                Response.Redirect("newuser.aspx" + Shared.ReturnTo(HttpContext.Current), true);
            using (var db = new iSpyCentralDA.dbEntities(Shared.ConnStr))
            {
                if (sOut == "")
                {
                    var access = db.Accesses.SingleOrDefault(p => p.Ident == g);
                    if (access == null)
                        sOut = "Access configuration not found - it may have been deleted.";
                    else
                    {
                        if (access.FromUserID == SessionObject.UserId)
                        {
                            sOut =
                                "You cannot add an access permission to your own account. Please <a href=\"default.aspx?logout=y\">logout</a> and try the link again.";
                        }
                        else
                        {
                            // A null UserID marks an unclaimed invite; once it is set, every later
                            // use of the same link gets the already-claimed message.
                            if (access.UserID == null)
                            {
                                access.UserID = SessionObject.UserId;
                                db.SaveChanges();
                            }
                            else
                            {
                                sOut = "Access link already claimed";
                            }
                        }
                       
                    }
                }

            }
            if(sOut == "")
                Response.Redirect("watch_new.aspx", true);
            Response.Write(sOut);
        }
    }
}
