namespace iSpyCentral
{
    public partial class Resetpassword
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
