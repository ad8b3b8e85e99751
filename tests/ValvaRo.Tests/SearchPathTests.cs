using System.Collections.Generic;
using ValvaRo.Search;
using Xunit;

namespace ValvaRo.Tests
{
    public class SearchPathTests
    {
        [Theory]
        [InlineData(@"\\Mailbox\Inbox", "\\", @"Mailbox\Inbox\")]
        [InlineData(@"C:\Mail\\2020\", "\\", @"C:\Mail\2020\")]
        [InlineData("https://host/sites/a*", "*", "https://host/sites/a*")]
        [InlineData(@"\", "\\", "")]
        public void NormaliseLocation_DropsEmptyNamesAndEndsEachWithOneSeparator(string location, string separator, string normalised)
        {
            Assert.Equal(normalised, PathInformation.NormaliseLocation(location, separator));
        }

        [Fact]
        public void ItemPath_SplitsAtTheLastSeparatorAndNormalisesOnlyItsFolder()
        {
            var item = new Location("Sharepoint", "https://host/sites/a**/sites/a/Lib/x.msg", "*");

            Assert.True(item.IsItem);
            Assert.Equal("https://host/sites/a**", item.FolderName);
            Assert.Equal("/sites/a/Lib/x.msg", item.ItemName);
            Assert.Equal(new[] { "https://host/sites/a", "/sites/a/Lib/x.msg" }, item.NormalisedPath.Split('*'));

            item.Path = @"https://host/sites/a*";
            Assert.True(item.IsFolder);
            Assert.Equal("https://host/sites/a*", item.NormalisedPath);
        }

        [Fact]
        public void FolderHelpers_CombineTrimAndNameFolders()
        {
            Assert.Equal(@"C:\Mail\2020\", PathInformation.CombineFolder(@"C:\Mail", "2020", "\\"));
            Assert.Equal(@"C:\Mail\x.msg", PathInformation.CombineLocation(@"C:\Mail\", "x.msg", "\\"));
            Assert.Equal(@"C:\Mail\", PathInformation.TrailFolderSeparator(@"C:\Mail\", "\\"));
            Assert.Equal("2020", PathInformation.GetItemName(PathInformation.TrimFolderSeparator(@"C:\Mail\2020\", "\\"), "\\"));
            Assert.Equal("Mail", PathInformation.GetItemName("Mail", "\\"));
        }

        [Fact]
        public void Locations_CompareWithoutRegardToCase()
        {
            var folder = new Location("File", @"C:\Mail\", "\\");
            var same = new Location("file", @"c:\mail\", "\\");

            Assert.Equal(folder, same);
            Assert.Equal(folder.GetHashCode(), same.GetHashCode());
            Assert.Equal(0, folder.CompareTo(same));
            Assert.True(new HashSet<Location> { folder }.Contains(same));
            Assert.NotEqual(folder, new Location("Outlook", @"C:\Mail\", "\\"));
            Assert.True(folder.FolderEquals(new Location("File", @"C:\MAIL\x.msg", "\\")));
            Assert.False(folder.FolderEquals(new Location("File", @"C:\Mail\2020\x.msg", "\\")));
        }

        [Fact]
        public void UpdateFrom_TakesThePathAndTellsIfTheChangeIsMajorOrMinor()
        {
            var location = new Location("File", @"C:\Mail\", "\\");
            var caseOnly = new Location("File", @"C:\MAIL\", "\\");
            var moved = new Location("File", @"D:\Mail\", "\\");
            var changed = new List<string>();
            location.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            Assert.False(location.HasMajorChange(caseOnly));
            Assert.True(location.HasMinorChange(caseOnly));
            Assert.True(location.HasMajorChange(moved));

            location.UpdateFrom(moved);
            Assert.Equal(@"D:\Mail\", location.Path);
            Assert.Equal(new[] { "Path" }, changed);
            Assert.Equal(@"D:\Mail\", location.NormalisedPath);
        }
    }
}
