/*
 * Mobile user control whose code-behind does nothing, since Page_Load is empty.
 */
using System;
using System.Web.UI;

namespace iSpyCentral.mobile.controls
{
    public class NotConnected : UserControl
    {       

        protected void Page_Load(object sender, EventArgs e)
        {
            
        }

    }
}
