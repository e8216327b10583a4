/*
 * Writes the result of Shared.LoginTest for the un and pwd query values to the response.
 */
using System;
using System.Web.UI;

namespace iSpyCentral
{
	public partial class test : Page
	{
		protected void Page_Load(object sender, EventArgs e)
		{
			var un = Request.QueryString["un"];
			var pwd = Request.QueryString["pwd"];

			Response.Write(Shared.LoginTest(un, pwd));
		}
	}
}
