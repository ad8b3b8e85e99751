using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Data.SQLite;
using Microsoft.Win32;
using Pellenex.ValvaRo.Collections.Utilities;
using Pellenex.ValvaRo.Collections.Utilities.IO;
using Pellenex.ValvaRo.Collections.Utilities.Locations;
using Pellenex.ValvaRo.Collections.Utilities.Model;
using Pellenex.ValvaRo.StoresDb;
using Xunit;

namespace ValvaRo.Tests
{
    /// <summary>
    /// Collection files (.mmcollection) read and written through the collections utilities, the collections list
    /// in mmStores.db, and ValvaRo.AppendLocation. The collection schema is read from the installation folder,
    /// which the product's setting points at the test output while a test runs.
    /// </summary>
    [Collection("StoresDb")]
    public class CollectionsTests : IDisposable
    {
        private const string ProductKey = @"Software\Pellenex\ValvaRo";
        private readonly string folder = Path.Combine(Path.GetTempPath(), "collections-" + Guid.NewGuid().ToString("N"));
        private readonly object installationFolder;
        private readonly bool productKeyExisted;

        public CollectionsTests()
        {
            Directory.CreateDirectory(folder);
            using (var existing = Registry.CurrentUser.OpenSubKey(ProductKey))
                productKeyExisted = existing != null;
            using (var key = Registry.CurrentUser.CreateSubKey(ProductKey))
            {
                installationFolder = key.GetValue("Installation Folder");
                key.SetValue("Installation Folder", AppDomain.CurrentDomain.BaseDirectory);
            }
        }

        public void Dispose()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(ProductKey))
            {
                if (installationFolder == null)
                    key.DeleteValue("Installation Folder", false);
                else
                    key.SetValue("Installation Folder", installationFolder);
            }
            if (!productKeyExisted)
            {
                using (var key = Registry.CurrentUser.OpenSubKey(ProductKey))
                    if (key.ValueCount == 0 && key.SubKeyCount == 0)
                        Registry.CurrentUser.DeleteSubKey(ProductKey, false);
            }
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }

        /// <summary>Writes a collection file the way auto discovery writes one</summary>
        private string WriteCollection(string name, params string[] folders)
        {
            string file = Path.Combine(folder, name + ".mmcollection");
            File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<valvaro xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">\n  <locations>\n"
                + string.Concat(folders.Select((path, i) => "    <store id=\"" + Guid.NewGuid() + "\">\n      <type>msg</type>\n      <description>Location " + i + "</description>\n      <folder>" + path + "</folder>\n    </store>\n"))
                + "  </locations>\n</valvaro>\n");
            return file;
        }

        private static string LoadTime(string file) => FileLocator.GetLastModifiedTime(file, "standard").ToString();

        private static List<EditableFilingLocation> Read(string file) =>
            CollectionFileManager.BuildCollectionFileManager(file, CollectionType.LocalAndNetwork).GetFilingLocations("store").ToList();

        [Fact]
        public void CollectionFile_EditedAndSaved_ReadsBackWithTheChanges()
        {
            string file = WriteCollection("Projects", @"C:\Projects\Alpha", @"C:\Projects\Beta", @"C:\Projects\Gamma");
            var manager = CollectionFileManager.BuildCollectionFileManager(file, CollectionType.LocalAndNetwork);
            string loaded = LoadTime(file);
            var locations = manager.GetFilingLocations("store").ToList();
            Assert.Equal(new[] { "Location 0", "Location 1", "Location 2" }, locations.Select(l => l.Description));

            string betaId = locations[1].Id;
            locations[1].Description = "Beta";
            locations[1].Path = @"C:\Projects\Beta 2";
            locations.RemoveAt(0);
            locations.Insert(1, EditableFilingLocation.Build(@"C:\Projects\Delta", "Delta", FilingLocationUsageType.DefaultFiling));
            manager.SaveFilingLocations(locations.AsReadOnly(), "store", loaded);

            var saved = Read(file);
            Assert.Equal(new[] { "Beta", "Delta", "Location 2" }, saved.Select(l => l.Description));
            Assert.Equal(new[] { @"C:\Projects\Beta 2", @"C:\Projects\Delta", @"C:\Projects\Gamma" }, saved.Select(l => l.Path));
            Assert.Equal(betaId, saved[0].Id);
            Assert.StartsWith(Environment.NewLine + "Modified by: " + Environment.UserName, File.ReadAllText(file).Split(new[] { "<!--" }, StringSplitOptions.None)[1]);
            Assert.False(File.Exists(file + ".tmp"));
        }

        [Fact]
        public void Location_MovedToAnotherCollection_LeavesOneAndJoinsTheOther()
        {
            string from = WriteCollection("From", @"C:\Projects\Alpha", @"C:\Projects\Beta");
            string to = WriteCollection("To", @"C:\Projects\Gamma");
            var manager = CollectionFileManager.BuildCollectionFileManager(from, CollectionType.LocalAndNetwork);
            string loaded = LoadTime(from);
            var locations = manager.GetFilingLocations("store").ToList();
            var moving = locations[1];

            locations.Remove(moving);
            manager.SaveFilingLocations(locations.AsReadOnly(), "store", loaded);
            using (var collections = new CollectionsManager())
                collections.AddTo(to, new[] { moving }, CollectionType.LocalAndNetwork);

            Assert.Equal(new[] { @"C:\Projects\Alpha" }, Read(from).Select(l => l.Path));
            Assert.Equal(new[] { @"C:\Projects\Gamma", @"C:\Projects\Beta" }, Read(to).Select(l => l.Path));
            Assert.Equal(moving.Id, Read(to)[1].Id);
        }

        [Fact]
        public void CollectionsList_IsReadFromTheStoresDatabase()
        {
            string file = WriteCollection("Listed", @"C:\Projects\Alpha");
            string discovered = "{\"protocol\":\"FileSystem\",\"name\":\"Discovered " + Guid.NewGuid().ToString("N") + "\"}";
            using (var stores = new Stores())
                stores.InsertIntoCollection("autodiscovery", discovered, true, false, out int id);
            using (var connection = new SQLiteConnection("Data Source=" + Stores.DatabasePath))
            using (var insert = new SQLiteCommand("INSERT INTO Collections (type, path, unloaded, hidden) VALUES ('standard', @path, 0, 0)", connection))
            {
                connection.Open();
                insert.Parameters.AddWithValue("@path", file);
                insert.ExecuteNonQuery();
            }

            // The collections' status watcher is a BackgroundWorker; outside xunit's context its end is not waited for.
            SynchronizationContext.SetSynchronizationContext(null);
            using (var collections = new CollectionsManager())
            {
                int duplicates = 0;
                collections.OnItemDuplicate += (sender, e) => duplicates++;
                collections.UpdateSelection(file);
                CollectionPanelItem listed = collections.SelectedItem;
                Assert.Equal("Listed", listed.Collection);
                Assert.Equal(CollectionType.LocalAndNetwork, listed.CollectionType);
                Assert.Equal("loaded", listed.LoadStatus);
                Assert.True(listed.IsValid);

                CollectionPanelItem auto = collections.Items.Single(i => i.Path == discovered);
                Assert.Equal(CollectionType.AutoFilter, auto.CollectionType);
                Assert.Equal("unloaded", auto.LoadStatus);
                Assert.False(auto.IsValid);

                Assert.Same(listed, collections.Add(file, CollectionType.LocalAndNetwork));
                Assert.Equal(1, duplicates);
                Assert.Single(collections.Items, i => i.Path == file);
            }
        }

        [Fact]
        public void AppendLocation_FromItsCommandLine_AddsTheLocationOnce()
        {
            string file = WriteCollection("Append", @"C:\Projects\Alpha");
            var output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                global::ValvaRo.AppendLocation.Program.Main(new[] { file, @"C:\Projects\Archive", "Archive" });
                global::ValvaRo.AppendLocation.Program.Main(new[] { file, @"C:\PROJECTS\ARCHIVE", "Again" });
            }
            finally
            {
                Console.SetOut(console);
            }

            string[] results = output.ToString().Split('\n').Where(line => line.StartsWith("Append Location result")).ToArray();
            Assert.Equal(new[] { "Append Location result: Success", "Append Location result: Failed" }, results.Select(r => r.Trim()));
            var archive = Read(file).Single(l => l.Description == "Archive");
            Assert.Equal(@"C:\Projects\Archive", archive.Path);
            Assert.Equal(FilingLocationUsageType.FileAndSearch, archive.UsageType);
            Assert.Equal(2, Read(file).Count);
        }

        [Fact]
        public void CollectionFile_ChangedByAnotherUserAfterLoading_IsNotOverwritten()
        {
            string file = WriteCollection("Shared", @"C:\Projects\Alpha");
            var manager = CollectionFileManager.BuildCollectionFileManager(file, CollectionType.LocalAndNetwork);
            string loaded = LoadTime(file);
            var locations = manager.GetFilingLocations("store").ToList();
            bool told = false;
            manager.CollectionModifiedAfterLoad += (sender, e) => told = true;

            File.SetLastWriteTimeUtc(file, File.GetLastWriteTimeUtc(file).AddMinutes(1));
            string before = File.ReadAllText(file);
            locations.Clear();

            Assert.Throws<CollectionMidAirCollisionException>(() => manager.SaveFilingLocations(locations.AsReadOnly(), "store", loaded));
            Assert.True(told);
            Assert.Equal(before, File.ReadAllText(file));
        }

        [Fact]
        public void CollectionFile_UsageTypes_AreKeptUnlessSavedCompatible()
        {
            string file = WriteCollection("Usage");
            string compatible = WriteCollection("Compatible");
            var usages = new[] { FilingLocationUsageType.Filing, FilingLocationUsageType.Retrieval, FilingLocationUsageType.None, FilingLocationUsageType.DefaultFiling };
            var locations = usages.Select((usage, i) => EditableFilingLocation.Build(@"C:\Usage\" + i, "Usage " + i, usage)).ToList().AsReadOnly();

            var manager = CollectionFileManager.BuildCollectionFileManager(file, CollectionType.LocalAndNetwork);
            manager.GetFilingLocations("store");
            manager.SaveFilingLocations(locations, "store", LoadTime(file));
            var compatibleManager = CollectionFileManager.BuildCollectionFileManager(compatible, CollectionType.LocalAndNetwork);
            compatibleManager.GetFilingLocations("store");
            compatibleManager.SaveFilingLocations(locations, "store", LoadTime(compatible), 2);

            Assert.Equal(new[] { FilingLocationUsageType.Search, FilingLocationUsageType.File, FilingLocationUsageType.None, FilingLocationUsageType.FileAndSearch }, Read(file).Select(l => l.UsageType).ToArray());
            Assert.All(Read(compatible), l => Assert.Equal(FilingLocationUsageType.FileAndSearch, l.UsageType));
        }

        [Fact]
        public void CollectionFile_NotMatchingTheSchema_IsNotOpened()
        {
            string file = Path.Combine(folder, "Broken.mmcollection");
            File.WriteAllText(file, "<valvaro><locations><store><folder>C:\\A</folder><colour>red</colour></store></locations></valvaro>");

            Assert.Throws<FormatException>(() => Read(file));
        }

        [Fact]
        public void CollectionFile_OpenForReadingInAnotherProgram_IsRatedReadOnly()
        {
            string file = WriteCollection("Held", @"C:\Projects\Alpha");

            using (File.OpenRead(file))
                Assert.Equal(CollectionStatus.ReadOnly, FileSystem.CheckFileAvailable(file));
            Assert.Equal(CollectionStatus.ReadWrite, FileSystem.CheckFileAvailable(file));
        }
    }
}
