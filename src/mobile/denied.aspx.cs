/*
 * Page code-behind with an empty load handler; markup supplies all output.
 */
using System;
using System.Web.UI;
using iSpyCentral;
using iSpyCentralDA;

namespace iSpyCentral.mobile
{
    public partial class Denied : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
