using ValvaRo.Telemetry;
using Xunit;

namespace ValvaRo.Tests
{
    public class TelemetryTests
    {
        [Fact]
        public void QuickFileTag_DecodesWhatTheFilingMenuEncoded()
        {
            var sent = new QuickFileTelemetryContext("9c1f-guid", true, 2, 5, "SharePoint");

            string tag = TelemetryHelper.EncodeQuickFileTag(sent);
            QuickFileTelemetryContext read = TelemetryHelper.DecodeQuickFileTag(tag);

            Assert.Equal("v1|1|2|5|SharePoint|9c1f-guid", tag);
            Assert.Equal(sent, read);
        }

        [Fact]
        public void QuickFileTag_OtherShapesDecodeAsInertDefaults()
        {
            // A plain GUID (legacy), another version, a protocol holding the separator, and no tag.
            foreach (string tag in new[] { "9c1f-guid", "v2|1|2|5|Box|g", "v1|1|2|5|A|B|g" })
            {
                Assert.Equal(new QuickFileTelemetryContext(tag, false, -1, 0, ""), TelemetryHelper.DecodeQuickFileTag(tag));
            }
            Assert.Equal(new QuickFileTelemetryContext("", false, -1, 0, ""), TelemetryHelper.DecodeQuickFileTag(null));
        }

        [Fact]
        public void QuickFileTag_MalformedNumbersFallBack()
        {
            QuickFileTelemetryContext read = TelemetryHelper.DecodeQuickFileTag("v1|1|x||Box|g");

            Assert.Equal(new QuickFileTelemetryContext("g", true, -1, 0, "Box"), read);
        }

        [Fact]
        public void ResolveProductTag_RoutesInternalAccountsOnly()
        {
            Assert.Equal(TelemetryHelper.InternalProductTag, TelemetryHelper.ResolveProductTag(" 19000001 "));
            Assert.Equal(TelemetryHelper.InternalProductTag, TelemetryHelper.ResolveProductTag("64665566"));
            Assert.Equal(TelemetryHelper.ProductionProductTag, TelemetryHelper.ResolveProductTag("19000002"));
            Assert.Equal(TelemetryHelper.ProductionProductTag, TelemetryHelper.ResolveProductTag(null));
        }
    }
}
