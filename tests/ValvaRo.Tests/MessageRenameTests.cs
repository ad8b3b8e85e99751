using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Common.Registry;
using Microsoft.Win32;
using Pellenex.ValvaRo.BatchFiling;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace ValvaRo.Tests
{
    /// <summary>
    /// The message renamer (ValvaRo.MessageRename.exe) run from its command line on a config file
    /// written as MessageRenameHelper writes it, over .msg files saved by the Outlook stand-in.
    /// </summary>
    public class MessageRenameTests : IDisposable
    {
        private const string Pattern = "%Sent_Y%-%Sent_m%-%Sent_d%_%SenderName%_%Subject%";
        private readonly string root = Path.Combine(Path.GetTempPath(), "valvaro-rename-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

        public MessageRenameTests()
        {
            Directory.CreateDirectory(root);
            using (var mirror = Registry.CurrentUser.CreateSubKey(MirroredSettings.MirrorPath))
            {
                mirror.SetValue("ReceivedFilenamePattern", Pattern);
            }
        }

        public void Dispose()
        {
            using (var mirror = Registry.CurrentUser.OpenSubKey(MirroredSettings.MirrorPath, true))
            {
                mirror?.DeleteValue("ReceivedFilenamePattern", false);
            }
            Directory.Delete(root, true);
        }

        private static Outlook.OutlookItem Mail(string subject, string comment = null)
        {
            var mail = (Outlook.OutlookItem)new Outlook.Application().CreateItem(Outlook.OlItemType.olMailItem);
            mail.SenderName = "Carl Diaz";
            mail.Subject = subject;
            mail.Sent = true;
            mail.SentOn = new DateTime(2021, 3, 5, 9, 0, 0);
            if (comment != null)
            {
                mail.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x3004001F", comment);
            }
            return mail;
        }

        private string Rename(bool jsonOutput = false)
        {
            var data = new MessageRenameHelper.Data
            {
                debug = true,
                delimiter = ",",
                reuseOutlookSession = false,
                jsonOutput = jsonOutput,
                Cleaner = new MessageRenameHelper.Cleaner { root = root.TrimEnd(Path.DirectorySeparatorChar) + @"\", deleteFolder = @"Deleted\", suffixLimit = 3, extensions = ".msg" },
            };
            string config = Path.Combine(Path.GetTempPath(), "message_rename" + Guid.NewGuid().ToString() + ".json");
            File.WriteAllText(config, Newtonsoft.Json.JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.Indented));
            try
            {
                string exe = Path.Combine(Path.GetDirectoryName(new Uri(typeof(MessageRenameTests).Assembly.CodeBase).LocalPath), "ValvaRo.MessageRename.exe");
                var start = new ProcessStartInfo("mono", "\"" + exe + "\" \"" + config + "\"") { UseShellExecute = false, RedirectStandardError = true };
                start.EnvironmentVariables["MONO_IOMAP"] = "all";
                using (var process = Process.Start(start))
                {
                    string log = process.StandardError.ReadToEnd();
                    Assert.True(process.WaitForExit(120000), log);
                    return log;
                }
            }
            finally
            {
                File.Delete(config);
            }
        }

        [Fact]
        public void RenamesTheFolderByThePattern()
        {
            Mail("Invoice").SaveAs(root + "a.msg", Outlook.OlSaveAsType.olMSG);
            Mail("Minutes").SaveAs(root + "b.msg", Outlook.OlSaveAsType.olMSG);

            string log = Rename();

            Assert.True(File.Exists(root + "2021-03-05_Carl Diaz_Invoice.msg"), log);
            Assert.True(File.Exists(root + "2021-03-05_Carl Diaz_Minutes.msg"), log);
            Assert.Equal(2, Directory.GetFiles(root).Length);
        }

        /// <summary>
        /// A plain duplicate of a name already taken is moved to the delete folder; a commented one
        /// takes the first free suffix instead.
        /// </summary>
        [Fact]
        public void DuplicatesGoToTheDeleteFolderUnlessCommented()
        {
            Mail("Invoice").SaveAs(root + "2021-03-05_Carl Diaz_Invoice.msg", Outlook.OlSaveAsType.olMSG);
            Mail("Invoice").SaveAs(root + "copy.msg", Outlook.OlSaveAsType.olMSG);
            Mail("Invoice", "paid").SaveAs(root + "noted.msg", Outlook.OlSaveAsType.olMSG);

            string log = Rename();

            Assert.True(File.Exists(root + @"Deleted/copy.msg"), log);
            Assert.True(File.Exists(root + "2021-03-05_Carl Diaz_Invoice_1.msg"), log);
            Assert.Equal(2, Directory.GetFiles(root).Length);
        }

        [Fact]
        public void TheJsonLogHasOneJsonObjectPerLine()
        {
            Mail("Quote").SaveAs(root + "a.msg", Outlook.OlSaveAsType.olMSG);

            string[] lines = Rename(true).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

            // The configured root ends in a backslash.
            Assert.Contains(lines.Select(line => Newtonsoft.Json.Linq.JObject.Parse(line)), entry => (string)entry["data"] == root.TrimEnd(Path.DirectorySeparatorChar) + @"\");
        }

        /// <summary>The keys MessageRenameHelper writes are the ones the renamer reads.</summary>
        [Fact]
        public void TheRenamerReadsEveryKeyTheHelperWrites()
        {
            var data = new MessageRenameHelper.Data { debug = true, delimiter = ";", reuseOutlookSession = true, jsonOutput = true, Cleaner = new MessageRenameHelper.Cleaner { root = @"c:\Mail\", deleteFolder = @"Old\", suffixLimit = 7, extensions = ".msg;.eml" } };
            var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.Indented)));

            var configuration = new MessageRename.Configuration(stream);

            Assert.True(configuration.Debug && configuration.ReuseOutlookSession && configuration.JsonOutput);
            Assert.Equal(new[] { @"c:\Mail\", @"Old\", "7", ".msg|.eml" }, new[] { configuration.RootFolder, configuration.DeleteFolder, configuration.SuffixLimit.ToString(), string.Join("|", configuration.Extensions) });
        }

        [Fact]
        public void ThePatternFillsItsFieldsAndReplacesCharactersFilesCannotHold()
        {
            using (var mirror = Registry.CurrentUser.CreateSubKey(MirroredSettings.MirrorPath))
            {
                mirror.SetValue("ReceivedFilenamePattern", "%Sent_y%%Sent_m%%Sent_d%-%Sent_H%%Sent_M%_%Subject% %Other%");
            }

            Assert.Equal("210305-0900_RE_ a_b_c_ %Other%", Expansions.BuildBaseName(Mail("x"), @"RE: a/b\c?", root));
        }
    }
}
