/*
 * Lists all users with enable and disable links that post back to this page. The link argument,
 * such as disable:5, reaches RaisePostBackEvent after Page_Load and is applied in Page_PreRender
 * before the list is read, so the table shows the new state. PreRender then stores a per-session
 * key in view state that the next postback must match.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using iSpyCentralDA;

namespace iSpyCentral.admin
{
    public class users : Page, IPostBackEventHandler
    {
        public string UserList = "";
        private string _task;

        // Only a page given to this session posts back: its view state carries the session's key.
        public void RaisePostBackEvent(string eventArgument)
        {
            // A postback whose view state key is missing or differs from the session's leaves
            // _task null, so Page_PreRender changes nothing.
            if (ViewState["UserKey"] != null && ViewState["UserKey"].Equals(Session["UserKey"]))
            {
                _task = eventArgument;
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (SessionObject.UserId == -1)
            {
                Response.Redirect("../login.aspx" + Shared.ReturnTo(HttpContext.Current), true);
            }
        }

        protected void Page_PreRender(object sender, EventArgs e)
        {
            var db = new dbEntities(Shared.ConnStr);
            if (_task != null)
            {
                // The argument splits on the colon into the action and the numeric user id; an id
                // with no matching user is skipped.
                string task = _task.Split(':')[0];
                int id = Convert.ToInt32(_task.Split(':')[1]);
                User u1 = db.Users.SingleOrDefault(p => p.UserID == id);
                if (u1 != null)
                {
                    switch (task)
                    {
                        case "disable":
                            u1.IsActive = false;
                            break;
                        case "enable":
                            u1.IsActive = true;
                            break;
                    }
                    db.SaveChanges();
                }
            }
            // The session key is created once and reused, so pages rendered earlier in the same
            // session still pass the check.
            Session["UserKey"] = Session["UserKey"] ?? Guid.NewGuid().ToString();
            ViewState["UserKey"] = Session["UserKey"];
            foreach (User u in db.Users.OrderBy(p => p.Username).ToList())
            {
                UserList += "<tr><td>" + HttpUtility.HtmlEncode(u.Username) + "</td><td>" + HttpUtility.HtmlEncode(u.EmailAddress) + "</td><td>" + (u.IsAdmin ? "Yes" : "No") + "</td><td>" + (u.IsActive ? "Yes" : "No") + "</td>";
                UserList += "<td><a href=\"" + ClientScript.GetPostBackClientHyperlink(this, (u.IsActive ? "disable:" : "enable:") + u.UserID) + "\">" + (u.IsActive ? "Disable" : "Enable") + "</a></td></tr>";
            }
            db.Dispose();
        }

    }
}
