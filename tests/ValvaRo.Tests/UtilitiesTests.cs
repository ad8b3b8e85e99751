using System;
using Common.Utilities;
using Xunit;

namespace ValvaRo.Tests
{
    public class UtilitiesTests
    {
        [Fact]
        public void SanitizeFilePathKeepsAPathAndRefusesShellCharactersAndTraversal()
        {
            Assert.Equal(@"C:\Program Files\ValvaRo\x64\MmSearch.exe",
                ProcessSanitizer.SanitizeFilePath(@"C:\Program Files\ValvaRo\x64\MmSearch.exe", "path"));
            Assert.Throws<ArgumentException>(() => ProcessSanitizer.SanitizeFilePath("a.exe\" & calc.exe", "path"));
            Assert.Throws<ArgumentException>(() => ProcessSanitizer.SanitizeFilePath(@"C:\ValvaRo\..\..\Windows\cmd.exe", "path"));
            Assert.Throws<ArgumentNullException>(() => ProcessSanitizer.SanitizeFilePath(" ", "path"));
        }

        [Fact]
        public void SanitizeFilePathRefusesAnExtensionNotAllowed()
        {
            Assert.Equal("report.TXT", ProcessSanitizer.SanitizeFilePath("report.TXT", new[] { ".txt" }, "reportFile"));
            Assert.Throws<ArgumentException>(() => ProcessSanitizer.SanitizeFilePath("report.txt.exe", new[] { ".txt" }, "reportFile"));
        }

        [Fact]
        public void SanitizeArgumentKeepsQuotedTextWholeAndRefusesControlCharacters()
        {
            // Between quotes, \" is a quote and a backslash before the closing quote is doubled.
            Assert.Equal(@"say \""hi\"" C:\dir\\", ProcessSanitizer.SanitizeArgument(@"say ""hi"" C:\dir\", "terms"));
            Assert.Equal(string.Empty, ProcessSanitizer.SanitizeArgument(string.Empty, "terms"));
            Assert.Throws<ArgumentException>(() => ProcessSanitizer.SanitizeArgument("a\r\nb", "terms"));
        }

        [Fact]
        public void ValidateHttpUrlAllowsOnlyWebAddresses()
        {
            Assert.Equal("https://tenant.example/sites/x/Shared%20Documents/A",
                UriValidator.ValidateHttpUrl("https://tenant.example/sites/x/Shared Documents/A", "url"));
            Assert.Throws<ArgumentException>(() => UriValidator.ValidateHttpUrl("file:///C:/Windows/system32/cmd.exe", "url"));
            Assert.Throws<ArgumentException>(() => UriValidator.ValidateHttpUrl("Inbox", "url"));
        }

        [Fact]
        public void ValidateUrlKeepsFilePathsAndRefusesOtherSchemes()
        {
            Assert.Equal("file:///srv/share/folder", UriValidator.ValidateUrl("file:///srv/share/folder", "target"));
            Assert.Throws<ArgumentException>(() => UriValidator.ValidateUrl("javascript:alert(1)", "target"));
        }

        [Fact]
        public void JsonLocationFromPathMergesSiteLibraryAndFolder()
        {
            // As written by auto discovery: no protocol, library as a server-relative path.
            JsonLocation location = JsonLocation.GetLocationFromPath(
                "Json:{\"site\":\"https://tenant.example/sites/x\",\"library_urn\":\"/sites/x/Shared Documents\",\"folder\":\"A/B\"}\\");

            Assert.Equal(Protocol.Json, location.Protocol);
            Assert.Equal(Protocol.SharePoint, location.Protocol);
            Assert.Equal("https://tenant.example/sites/x/Shared Documents/A/B", location.GetFullPath());
            Assert.Null(JsonLocation.GetLocationFromPath(@"FileSystem:C:\Filing\A"));
        }

        [Fact]
        public void MergeStringsOnlyResolvesServerRelativeParts()
        {
            Assert.Equal("https://tenant.example/Docs/A", JsonLocation.MergeStrings("https://tenant.example/", "/Docs/A"));
            // A folder named like its library is a subfolder, not the same segment.
            Assert.Equal("/sites/x/Docs/Docs", JsonLocation.MergeStrings("/sites/x/Docs", "Docs"));
            Assert.Equal("/sites/x/Docs", JsonLocation.MergeStrings("/sites/x/Docs", string.Empty));
        }
    }
}
