using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using iSpyCentralDA;

namespace iSpyCentral.admin
{
    public class users : Page
    {
        public string UserList = "";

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
            if (Request.QueryString["task"] != null)
            {
                string task = Request.QueryString["task"].ToLower();
                int id = Convert.ToInt32(Request.QueryString["id"]);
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
            foreach (User u in db.Users.OrderBy(p => p.Username).ToList())
            {
                UserList += "<tr><td>" + u.Username + "</td><td>" + u.EmailAddress + "</td><td>" + (u.IsAdmin ? "Yes" : "No") + "</td><td>" + (u.IsActive ? "Yes" : "No") + "</td>";
                UserList += "<td><a href=\"users.aspx?task=" + (u.IsActive ? "disable" : "enable") + "&id=" + u.UserID + "\">" + (u.IsActive ? "Disable" : "Enable") + "</a></td></tr>";
            }
            db.Dispose();
        }

    }
}
