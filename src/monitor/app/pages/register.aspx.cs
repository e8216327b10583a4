/*
 * Sets SpamTest to the current UTC tick count, as invariant-culture digits, encrypted through
 * EncDec with the EncryptKey setting.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using iSpyCentral;

namespace iSpyCentral.monitor.app.pages
{
    public partial class register : System.Web.UI.Page
    {
        public string SpamTest;
        protected void Page_Load(object sender, EventArgs e)
        {
            SpamTest = EncDec.EncryptData(DateTime.UtcNow.Ticks.ToString(System.Globalization.CultureInfo.InvariantCulture), Shared.Content("EncryptKey"));
        }
    }
}
