namespace iSpyCentral.Webservices
{
    public partial class API
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
