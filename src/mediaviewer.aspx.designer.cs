namespace iSpyCentral
{
    public partial class MediaViewer
    {
        protected global::System.Web.UI.WebControls.PlaceHolder phScroller;
        protected global::System.Web.UI.WebControls.Panel pnlNewConnection;
    }
}
