/*
 * Checks that the home page shows the new-system panel to an anonymous visitor while no account
 * exists, and that the first account created then sees an admin/config.aspx link and Sign Out
 * instead.
 */
using Xunit;

namespace Tests
{
    public class HomeTests : IClassFixture<Site>
    {
        private readonly Site _site;

        public HomeTests(Site site)
        {
            _site = site;
        }

        [Fact]
        public void NewSystemPanelShowsUntilTheFirstAccountWhichIsTheAdministrator()
        {
            var home = _site.NewBrowser().Get("/");
            Assert.Equal(200, home.Status);
            Assert.Contains("This is a new system", home.Body);

            var admin = _site.NewUser("admin");
            home = admin.Get("/");
            Assert.DoesNotContain("This is a new system", home.Body);
            Assert.Contains("admin/config.aspx", home.Body);
            Assert.Contains("Sign Out", home.Body);
        }
    }
}
