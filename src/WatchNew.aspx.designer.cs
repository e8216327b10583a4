namespace iSpyCentral
{
    public partial class WatchNew
    {
        protected global::System.Web.UI.WebControls.Panel pnlMobileDevice;
        protected global::System.Web.UI.WebControls.Panel pnlNewConnection;
        protected global::System.Web.UI.WebControls.Panel pnlMain;
    }
}
