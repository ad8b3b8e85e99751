using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using ValvaRo.AutoDiscovery;
using Xunit;

namespace ValvaRo.Tests
{
    /// <summary>
    /// The admin auto-discovery program's discovery jobs that run without a window: each writes
    /// .mmcollection files (and the ProjectWise user cache) into the output folders.
    /// </summary>
    public class AutoDiscoveryAdminTests : IDisposable
    {
        private static readonly Assembly Program = typeof(Globals).Assembly;
        private readonly string folder = Path.Combine(Path.GetTempPath(), "admin-discovery-" + Guid.NewGuid().ToString("N"));
        private readonly string savedPwData = Environment.GetEnvironmentVariable("PwDataFolder");

        public AutoDiscoveryAdminTests()
        {
            Directory.CreateDirectory(folder);
            Globals.Settings = new Settings();
            Globals.OutputDirectory = Path.Combine(folder, "Output");
            Globals.CentralDiscoveryDirectory = Path.Combine(folder, "CentralAutoDiscovery");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("PwDataFolder", savedPwData);
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }

        private static object Call(string type, string method, object target, params object[] args)
        {
            return Program.GetType(type).GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance).Invoke(target, args);
        }

        private static object New(string type, params object[] args)
        {
            return Activator.CreateInstance(Program.GetType(type), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, args, null);
        }

        /// <summary>Runs a discovery on a background worker as its window does; returns the final progress code.</summary>
        private static int Run(Func<BackgroundWorker, object> start)
        {
            int final = -1;
            var finished = new ManualResetEventSlim();
            var worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            worker.ProgressChanged += (s, e) =>
            {
                if (e.ProgressPercentage == 0 || e.ProgressPercentage >= 99)
                {
                    final = e.ProgressPercentage;
                    finished.Set();
                }
            };
            (start(worker) as Task)?.Wait();
            Assert.True(finished.Wait(TimeSpan.FromSeconds(30)));
            return final;
        }

        private static XElement[] Stores(string collectionFile)
        {
            return XDocument.Load(collectionFile).Root.Element("locations").Elements("store").ToArray();
        }

        [Fact]
        public void FileSystemDiscovery_WritesTheCollectionFiles()
        {
            string root = Path.Combine(folder, "Share");
            foreach (string job in new[] { "Job 1", "Job 2", "Archive" })
                Directory.CreateDirectory(Path.Combine(root, "Client", job, "Email"));
            string setupFile = Path.Combine(folder, "AutoDiscoveryFileSystem.txt");
            // Levels are split at "/", so the root is written with backslashes, as on a share.
            File.WriteAllText(setupFile, "directory|" + root.Replace('/', '\\') + "\\/folder|[c]/folder|[d]|[p]|Job/folder|Email" + Environment.NewLine);
            object setups = Call("ValvaRo.AutoDiscovery.Implementations.FileSystem.SetupUtilities", "LoadSetups", null, setupFile);
            object discovery = New("ValvaRo.AutoDiscovery.Implementations.FileSystem.FileSystemAutoDiscovery");

            Assert.Equal(100, Run(worker => Call("ValvaRo.AutoDiscovery.Implementations.FileSystem.FileSystemAutoDiscovery", "RunAutoDiscovery", discovery, worker, setups)));

            string collections = Path.Combine(Globals.OutputDirectory, "FileSystem", "Collections");
            Assert.Equal(new[] { "Client.mmcollection" }, File.ReadAllLines(Path.Combine(collections, "CreatedCollections.txt")));
            var stores = Stores(Path.Combine(collections, "Client.mmcollection"));
            Assert.Equal(new[] { "Job 1", "Job 2" }, stores.Select(s => (string)s.Element("description")).OrderBy(d => d));
            Assert.All(stores, s => Assert.EndsWith((string)s.Element("description") + "/Email", ((string)s.Element("folder")).Replace('\\', '/')));
        }

        [Fact]
        public void OneDriveExceptionIsWrittenToTheOneDriveLog()
        {
            ValvaRo.AutoDiscovery.Utilities.Logger.Log(ValvaRo.AutoDiscovery.Utilities.LogProtocol.OneDrive, new InvalidOperationException("drive not found"));

            Assert.Contains("drive not found", File.ReadAllText(Path.Combine(Globals.OneDriveLogsDirectory, "Log.txt")));
        }

        /// <summary>A ProjectWise datasource (the client's folder form) that this machine's user signs in to without a password.</summary>
        private void DataSource(params string[] folders)
        {
            string data = Path.Combine(folder, "pw");
            Environment.SetEnvironmentVariable("PwDataFolder", data);
            string ds = Path.Combine(data, "srv", "ds");
            Directory.CreateDirectory(ds);
            File.WriteAllLines(Path.Combine(ds, ".users"), new[] { Environment.UserName + ":secret:" + Environment.UserName + "@example.test", "bob:pw" });
            File.WriteAllLines(Path.Combine(ds, ".groups"), new[] { "Design:" + Environment.UserName + ",bob" });
            File.WriteAllLines(Path.Combine(ds, ".userlists"), new[] { "Project access:u:bob,g:Design" });
            foreach (string f in folders)
                Directory.CreateDirectory(Path.Combine(ds, f));
        }

        [Fact]
        public void ProjectWiseDiscovery_WritesTheTargetFoldersBelowTheRequiredPath()
        {
            DataSource("Projects/P1 Alpha/Email", "Projects/P2 Beta/Email", "Projects/P2 Beta/Drawings", "Archive/P0 Old/Email");
            Globals.Settings.AutoDiscovery.CentralMode = true;
            var settings = new AutoDiscoverySettings { DataSources = "srv:ds", TargetFolderName = "Email", RequiredPath = "Projects", DescriptionLevel = 2, CollectionNames = "PW Projects" };
            object discovery = New("ValvaRo.AutoDiscovery.Implementations.ProjectWise.ProjectWiseAutoDiscovery", settings);

            Assert.Equal(100, Run(worker => Call("ValvaRo.AutoDiscovery.Implementations.ProjectWise.ProjectWiseAutoDiscovery", "RunAutoDiscovery", discovery, worker)));

            var stores = Stores(Path.Combine(folder, "CentralAutoDiscovery", "ProjectWise", "Collections", "PW Projects.mmcollection"));
            Assert.Equal(new[] { "P1 Alpha|pw:\\\\srv:ds\\Documents\\Projects\\P1 Alpha\\Email", "P2 Beta|pw:\\\\srv:ds\\Documents\\Projects\\P2 Beta\\Email" },
                stores.Select(s => (string)s.Element("description") + "|" + (string)s.Element("folder")).OrderBy(s => s));
        }

        [Fact]
        public void ProjectWiseUserCache_WritesTheMembersOfGroupsAndAccessLists()
        {
            DataSource("Projects");
            object generator = New("ValvaRo.AutoDiscovery.Implementations.ProjectWise.ProjectWiseUserCacheGenerator", (object)new[] { "srv:ds" });

            // No security database is set, so the run ends in error after the cache file is written.
            Run(worker => Call("ValvaRo.AutoDiscovery.Implementations.ProjectWise.ProjectWiseUserCacheGenerator", "RunUserCacheGeneration", generator, worker));

            var cache = (JObject)JArray.Parse(File.ReadAllText(Path.Combine(folder, "CentralAutoDiscovery", "ProjectWise", "Collections", "UserCache.json"))).Single();
            Assert.Equal("srv:ds", (string)cache["name"]);
            Assert.Equal(new[] { Environment.UserName + "@example.test", "bob" }, cache["users"].Select(u => (string)u["x"]));
            Assert.Equal(new[] { 1, 2 }, cache["groups"].Single()["u"].Select(u => (int)u));
            var access = cache["accessLists"].Single();
            Assert.Equal(new[] { 2 }, access["u"].Select(u => (int)u));
            Assert.Equal(new[] { 1 }, access["g"].Select(g => (int)g));
        }

        [Fact]
        public void ProjectWiseUserCache_CancelledRun_WritesNoCache()
        {
            DataSource("Projects");
            object generator = New("ValvaRo.AutoDiscovery.Implementations.ProjectWise.ProjectWiseUserCacheGenerator", (object)new[] { "srv:ds", "srv:ds" });

            Assert.Equal(99, Run(worker =>
            {
                worker.CancelAsync();
                return Call("ValvaRo.AutoDiscovery.Implementations.ProjectWise.ProjectWiseUserCacheGenerator", "RunUserCacheGeneration", generator, worker);
            }));

            Assert.False(File.Exists(Path.Combine(folder, "CentralAutoDiscovery", "ProjectWise", "Collections", "UserCache.json")));
        }
    }
}
