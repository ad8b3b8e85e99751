using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Pellenex.ValvaRo.Managed;
using Xunit;

namespace ValvaRo.Tests
{
    public class AddinStartTests
    {
        internal const string Ribbon2009 = "http://schemas.microsoft.com/office/2009/07/customui";
        internal const string Ribbon2006 = "http://schemas.microsoft.com/office/2006/01/customui";

        /// <summary>The example host, built beside this test project in the same configuration.</summary>
        internal static string HostPath()
        {
            var testBin = new DirectoryInfo(Path.GetDirectoryName(new Uri(typeof(AddinStartTests).Assembly.CodeBase).LocalPath));
            string configuration = testBin.Parent.Name;
            var root = testBin;
            while (!Directory.Exists(Path.Combine(root.FullName, "stubs", "OutlookHost")))
            {
                root = root.Parent;
            }
            return Path.Combine(root.FullName, "stubs", "OutlookHost", "bin", configuration, testBin.Name, "OutlookHost.exe");
        }

        [Fact]
        public void TheHostStartsTheAddinGetsItsRibbonAndShutsItDown()
        {
            string home = Path.Combine(Path.GetTempPath(), "valvaro-host-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            try
            {
                var start = new ProcessStartInfo("mono", "\"" + HostPath() + "\" NoSuchControl")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                };
                start.EnvironmentVariables["HOME"] = home;
                start.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(home, ".local", "share");
                start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(home, ".config");
                start.EnvironmentVariables["MONO_IOMAP"] = "all";
                using (var host = Process.Start(start))
                {
                    var errors = host.StandardError.ReadToEndAsync();
                    string[] lines = host.StandardOutput.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.TrimEnd('\r')).ToArray();
                    Assert.True(host.WaitForExit(120000));
                    Assert.True(host.ExitCode == 0, string.Join("\n", lines) + errors.Result);

                    string[] steps = { "OnConnection: ValvaRo.Managed connected", "OnStartupComplete", "GetCustomUI(Microsoft.Outlook.Explorer): ribbon XML served", "Selected 2 mails", "NoSuchControl: no such control in the ribbon", "OnBeginShutdown", "OnDisconnection: ValvaRo.Managed shut down", "Outlook closed" };
                    int[] at = steps.Select(step => Array.FindIndex(lines, l => l.StartsWith(step, StringComparison.Ordinal))).ToArray();
                    Assert.True(at.All(i => i >= 0) && at.SequenceEqual(at.OrderBy(i => i)), string.Join("\n", lines));
                    // A new profile's data folder, made at the add-in's start.
                    Assert.True(Directory.Exists(Path.Combine(home, ".local", "share", "Pellenex", "ValvaRo")));
                }
            }
            finally
            {
                Directory.Delete(home, true);
            }
        }

        /// <summary>
        /// The quick-file menus are built in the 2009 namespace for the explorer and in the 2006 one
        /// for inspectors, and the explorer's contextual tabs are added to the first element of its
        /// customUI: the ribbons must be written to match, and Office rejects repeated ids.
        /// </summary>
        [Fact]
        public void TheRibbonsUseTheNamespacesTheirMenusAreBuiltIn()
        {
            var connect = new Connect();
            foreach (var window in new[] { Tuple.Create("Microsoft.Outlook.Explorer", Ribbon2009), Tuple.Create("Microsoft.Outlook.Mail.Read", Ribbon2006) })
            {
                XDocument ribbon = XDocument.Parse(connect.GetCustomUI(window.Item1));
                Assert.NotNull(ribbon.Declaration);
                Assert.Equal(XName.Get("customUI", window.Item2), ribbon.Root.Name);
                Assert.Equal(XName.Get("ribbon", window.Item2), ribbon.Root.Elements().First().Name);
                var ids = ribbon.Descendants().Select(e => (string)e.Attribute("id")).Where(id => id != null).ToList();
                Assert.Equal(ids.Count, ids.Distinct().Count());
            }
        }
    }
}
