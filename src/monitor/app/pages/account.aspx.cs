/*
 * Loads the signed-in user's Users row into the public field U while the context is open; First
 * throws if no row matches SessionObject.UserId.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using iSpyCentral;
using iSpyCentralDA;
using System.Linq;

namespace iSpyCentral.monitor.app.pages
{
    public partial class account : System.Web.UI.Page
    {
        public User U;
        protected void Page_Load(object sender, EventArgs e)
        {
            using (dbEntities d = new dbEntities(Shared.ConnStr))
            {
                U = d.Users.First(p => p.UserID == SessionObject.UserId);
            }


        }
    }
}
