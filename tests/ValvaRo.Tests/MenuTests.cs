using System;
using Common.Menu;
using Common.Registry;
using Xunit;

namespace ValvaRo.Tests
{
    public class MenuTests
    {
        private static string ManualsRoot()
        {
            using (var identification = new InstallationIdentification())
            {
                return "https://content.product.example/feature/manuals/" + identification.VersionLabel + "/Content/Resources/Manual Content/";
            }
        }

        [Fact]
        public void HelpTopicLinkIsAVersionedManualPage()
        {
            Assert.Equal(ManualsRoot() + "h_intro.htm", Invoke.CreateHelpTopicLink("H_Intro"));
            Assert.Equal(ManualsRoot() + "Filing with ValvaRo.htm#h_filing_dialog", Invoke.CreateHelpTopicLink("h_filing_dialog"));
            // A topic that carries its page and anchor keeps them as written.
            Assert.Equal(ManualsRoot() + "h_dashboard.htm#Filing_Assistant_Dashboard", Invoke.CreateHelpTopicLink("h_dashboard.htm#Filing_Assistant_Dashboard"));
        }

        [Fact]
        public void UnversionedFeaturePagesTakeNoParameter()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => Invoke.WebFeature("support", "upgrade"));
            Assert.Throws<ArgumentNullException>(() => Invoke.CreateHelpTopicLink(" "));
        }
    }
}
