using System;
using System.IO;
using System.Linq;
using Microsoft.SharePoint.Client;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using ValvaRo.SharePointSiteCollections;
using Xunit;

namespace ValvaRo.Tests
{
    /// <summary>
    /// The stand-in server with the tenant admin site setting pointed at it, before the site-collection code
    /// first reads the setting.
    /// </summary>
    public sealed class TenantAdminServer : IDisposable
    {
        private const string Mirror = @"Software\brineLix\ValvaRo\EmailSettingsCfg Mirror";

        public TenantAdminServer()
        {
            Server = new SharePointServer();
            using (var key = Registry.CurrentUser.CreateSubKey(Mirror))
                key.SetValue("SharePointTenantAdminSiteURL", Server.Root + "-admin");
        }

        public SharePointServer Server { get; }

        public void Dispose()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(Mirror))
                key.DeleteValue("SharePointTenantAdminSiteURL", false);
            Server.Dispose();
        }
    }

    public class SharePointBrowserTests : IClassFixture<TenantAdminServer>
    {
        private readonly SharePointServer server;

        public SharePointBrowserTests(TenantAdminServer admin)
        {
            server = admin.Server;
        }

        /// <summary>Makes a site collection through the product; returns its title and URL.</summary>
        private string[] NewSiteCollection()
        {
            string path = "p" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Assert.True(ManageSiteCollection.CreateSiteCollection("Projects " + path, path, "ann@example.test"));
            return new[] { "Projects " + path, server.Root + "/sites/" + path };
        }

        private string[] Members(string site, string group)
        {
            return server.Get(site + "/_api/web/sitegroups/getbyname('" + group + "')/users")["d"]["results"].Select(user => (string)user["Title"]).ToArray();
        }

        [Fact]
        public void SiteCollectionIsCreatedOnTheTenantAndListedWithItsUrl()
        {
            string[] site = NewSiteCollection();

            string[] titles = ManageSiteCollection.GetSiteCollections();
            int index = Array.IndexOf(titles, site[0]);
            Assert.True(index >= 0);
            Assert.Equal(site[1], ManageSiteCollection.CollectionUrls[index]);
            Assert.Equal(new[] { "ann@example.test" }, Members(site[1], site[0] + " Owners"));
        }

        [Fact]
        public void CreatingASiteCollectionThatExistsRethrowsTheServerRefusal()
        {
            string path = new Uri(NewSiteCollection()[1]).Segments.Last();

            var refused = Assert.Throws<ServerException>(() => ManageSiteCollection.CreateSiteCollection("Again", path, "ann@example.test"));
            Assert.StartsWith("A site already exists", refused.Message);
        }

        [Fact]
        public void UserIsAddedToASiteGroupAndRemovedAgain()
        {
            string[] site = NewSiteCollection();
            string members = site[0] + " Members";

            ManageSiteCollectionUsers.AddUser(site[1], members, "bob@example.test");
            Assert.Equal(new[] { "bob@example.test" }, Members(site[1], members));

            ManageSiteCollectionUsers.DeleteUser(members, "bob@example.test", site[1]);
            Assert.Empty(Members(site[1], members));
        }

        [Fact]
        public void SubsiteIsMadeFromTheValvaRoTemplateWhichIsInstalledOnlyOnce()
        {
            string[] site = NewSiteCollection();
            // The runner loads a shadow copy of the assembly: the package goes beside it as it ships beside the original.
            string shipped = Path.Combine(Path.GetDirectoryName(new Uri(typeof(ManageSiteCollection).Assembly.CodeBase).LocalPath), "ValvaRoSiteTemplate.wsp");
            string package = Path.Combine(Path.GetDirectoryName(typeof(ManageSiteCollection).Assembly.Location), "ValvaRoSiteTemplate.wsp");
            if (package != shipped)
                System.IO.File.Copy(shipped, package, true);

            // The first subsite uploads the package to the Solution Gallery and installs it.
            ManageSiteCollection.SolutionDeploy("Team", site[0], site[1], "Team mail", "team");
            ManageSiteCollection.SolutionDeploy("Board", site[0], site[1], "Board mail", "board");
            var refused = Assert.Throws<ServerException>(() => ManageSiteCollection.SolutionDeploy("Team again", site[0], site[1], "Team mail", "team"));
            Assert.Contains("is already in use", refused.Message);

            Assert.Equal("Team", (string)server.Get(site[1] + "/team/_api/web/title")["d"]["Title"]);
            string folder = Path.Combine(server.Data, "sharepoint", "sites", new Uri(site[1]).Segments.Last());
            Assert.Equal(System.IO.File.ReadAllBytes(shipped), System.IO.File.ReadAllBytes(Path.Combine(folder, "_catalogs", "solutions", "ValvaRoSiteTemplate.wsp")));
            foreach (string web in new[] { "team", "board" })
                Assert.EndsWith("#ValvaRoSiteTemplate", (string)JObject.Parse(System.IO.File.ReadAllText(Path.Combine(folder, web, ".web.json")))["WebTemplate"]);
        }
    }
}
