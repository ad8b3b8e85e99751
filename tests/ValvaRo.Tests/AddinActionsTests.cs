using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Common.Registry;
using Extensibility;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using Pellenex.ValvaRo.FilingUI.Model;
using Pellenex.ValvaRo.FilingUI.OutlookMethods;
using Pellenex.ValvaRo.Managed;
using Xunit;

namespace ValvaRo.Tests
{
    /// <summary>
    /// The add-in's actions and automatic prompts as Outlook sets them off: through the example host
    /// in its own process, and on the add-in connected to the stand-in Outlook in this one.
    /// </summary>
    [Collection("Startup chain")]
    public class AddinActionsTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "addin-" + Guid.NewGuid().ToString("N"));

        private readonly List<string> settings = new List<string>();

        private ApplicationClass outlook;

        private Connect connect;

        public AddinActionsTests()
        {
            Directory.CreateDirectory(root);
        }

        public void Dispose()
        {
            Array custom = new object[0];
            connect?.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
            outlook?.Quit();
            using (var mirror = Registry.CurrentUser.CreateSubKey(MirroredSettings.MirrorPath))
                settings.ForEach(name => mirror.DeleteValue(name, false));
            Directory.Delete(root, true);
        }

        private void Set(string name, string value)
        {
            using (var mirror = Registry.CurrentUser.CreateSubKey(MirroredSettings.MirrorPath))
                mirror.SetValue(name, value);
            settings.Add(name);
        }

        /// <summary>Outlook showing an inbox of received mails with these subjects, and the add-in connected to it.</summary>
        private MailItem[] Connected(params string[] subjects)
        {
            outlook = new ApplicationClass();
            var session = (NameSpaceClass)outlook.Session;
            session.SetCurrentUser("Dana Reyes", "dana.reyes@example.com");
            string pst = Path.Combine(root, "Outlook.pst");
            session.AddStore(pst);
            MAPIFolder inbox = session.Stores.Cast<Store>().Single(s => s.FilePath == pst).GetDefaultFolder(OlDefaultFolders.olFolderInbox);
            var mails = subjects.Select(subject =>
            {
                var mail = (MailItemClass)inbox.Items.Add(OlItemType.olMailItem);
                mail.Subject = subject;
                mail.SenderName = "Ann Lee";
                mail.SenderEmailAddress = "ann.lee@example.com";
                mail.To = "dana.reyes@example.com";
                mail.Sent = true;
                mail.SentOn = DateTime.Now.AddHours(-1);
                mail.ReceivedTime = DateTime.Now;
                mail.Save();
                return (MailItem)mail;
            }).ToArray();
            inbox.Display();
            // The filing UI keeps the Outlook it first met; the add-in runs in this one.
            Pellenex.ValvaRo.FilingUI.Utilities.ApplicationObject = outlook;
            connect = new Connect();
            Array custom = new object[0];
            connect.OnConnection(outlook, ext_ConnectMode.ext_cm_Startup, null, ref custom);
            return mails;
        }

        private sealed class Control : IRibbonControl
        {
            public Control(string id, object context)
            {
                Id = id;
                Context = context;
            }

            public string Id { get; }

            public object Context { get; }

            public string Tag => string.Empty;
        }

        private static List<string> Read(string database, string sql)
        {
            var rows = new List<string>();
            using (var connection = new SQLiteConnection("Data Source=" + database))
            {
                connection.Open();
                using (var command = new SQLiteCommand(sql, connection))
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                        rows.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(i => Convert.ToString(reader[i]))));
            }
            return rows;
        }

        /// <summary>The messages the add-in has logged in this process, with their data.</summary>
        private static List<string> AddinLog()
        {
            ManagedAddInLogger.Instance.Flush();
            return Read(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "brineLix", "ValvaRo", "Logs",
                "ODL-" + Process.GetCurrentProcess().ProcessName + "-ManagedAddin.s3db"), "SELECT Message, Data FROM Messages ORDER BY MessageId");
        }

        /// <summary>Every gated control of the explorer and mail inspector ribbons, and one that always runs.</summary>
        private static readonly string[] Controls =
        {
            "FileEmailsExplorer", "DynamicFileEmailsExplorer", "SearchButton", "QuickSearchExplorer", "ReviewExplorerButton", "CommentExplorerButton",
            "Preferences", "Collections", "BackupAndRestoreSettings", "SnapnSendButton", "FilingStatus", "SearchStatus", "AboutValvaRo",
            "FileEmailsInspector", "DynamicFileEmailsInspector", "QuickSearchInspector", "ReviewInspectorButton", "CommentInspectorButton",
            "CheckForUpdates",
        };

        /// <summary>
        /// Outlook asks getEnabled before a click: every action of the two ribbons is refused by the
        /// module check there, and the update check, which needs no module, runs.
        /// </summary>
        [Fact]
        public void TheRibbonActionsOfBothWindowsReachTheModuleCheck()
        {
            string home = Path.Combine(Path.GetTempPath(), "valvaro-host-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            try
            {
                var start = new ProcessStartInfo("mono", "\"" + AddinStartTests.HostPath() + "\" " + string.Join(" ", Controls))
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                };
                start.EnvironmentVariables["HOME"] = home;
                start.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(home, ".local", "share");
                start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(home, ".config");
                start.EnvironmentVariables["MONO_IOMAP"] = "all";
                // Outlook's part has no windows of its own: a message box the add-in shows fails and is logged.
                start.EnvironmentVariables.Remove("DISPLAY");
                using (var host = Process.Start(start))
                {
                    var errors = host.StandardError.ReadToEndAsync();
                    string[] lines = host.StandardOutput.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.TrimEnd('\r')).ToArray();
                    Assert.True(host.WaitForExit(120000));
                    Assert.True(host.ExitCode == 0, string.Join("\n", lines) + errors.Result);

                    // Behind the module check nothing is enabled; the update check runs before it.
                    foreach (string control in Controls.Take(Controls.Length - 1))
                    {
                        Assert.Contains(lines, l => l.StartsWith(control + ": disabled (On", StringComparison.Ordinal));
                    }
                    Assert.Contains("CheckForUpdates: OnRibbonControlAction done", lines);
                    string log = Path.Combine(home, ".local", "share", "brineLix", "ValvaRo", "Logs", "ODL-OutlookHost-ManagedAddin.s3db");
                    Assert.Contains("Info|On action always execute event of ribbon control|CheckForUpdates", Read(log, "SELECT ReportLevel, Message, Data FROM Messages"));
                }
            }
            finally
            {
                Directory.Delete(home, true);
            }
        }

        /// <summary>
        /// With the prompts on, moving the selection off a read mail and closing the window of a sent
        /// one each open the filing dialog for that mail (a WPF window, which does not load here).
        /// </summary>
        [Fact]
        public void MovingOffAReadMailAndClosingASentOnePromptToFileThem()
        {
            Set("FilingPromptOnExplorerSelectionChange", "1");
            Set("FilingPromptOnCloseInspector", "1");
            MailItem[] mails = Connected("Site visit minutes", "Drawing revision C");
            int start = AddinLog().Count;

            outlook.ActiveExplorer().AddToSelection(mails[0]);
            outlook.ActiveExplorer().ClearSelection();
            mails[1].Display(Type.Missing);
            outlook.ActiveInspector().Close(OlInspectorClose.olDiscard);

            var log = AddinLog().Skip(start).ToList();
            Assert.Contains(log, l => l.StartsWith("Unexpected error from Explorer selection: exception|") && l.Contains("FilingDialog"));
            Assert.Contains(log, l => l.StartsWith("Unexpected error in inspector close event: exception|") && l.Contains("FilingDialog"));
        }

        /// <summary>
        /// A reply to the mail selected in the explorer, or to a sent mail open in its window, carries
        /// the entry and store ids of the mail it answers.
        /// </summary>
        [Fact]
        public void AReplyNamesTheMailItAnswers()
        {
            MailItem[] mails = Connected("Site visit minutes", "Drawing revision C");
            outlook.ActiveExplorer().AddToSelection(mails[0]);
            mails[1].Display(Type.Missing);

            foreach (MailItem mail in mails)
            {
                MailItem reply = mail.Reply();
                Assert.Equal(mail.EntryID + "|" + Message.GetStoreEntryId(mail.PropertyAccessor), Message.GetCustomHeader(reply.PropertyAccessor, "mmRepliedToItem", false));
            }
        }

        /// <summary>Reviewing and commenting the selected mails (the comment typed into the dialog) mark each of them.</summary>
        [Fact]
        public void ReviewAndCommentMarkEachSelectedMail()
        {
            MailItem[] mails = Connected("Site visit minutes", "Drawing revision C");
            foreach (MailItem mail in mails)
                outlook.ActiveExplorer().AddToSelection(mail);
            EventHandler answer = (sender, e) =>
            {
                foreach (var dialog in System.Windows.Forms.Application.OpenForms.OfType<Pellenex.UserInterface.CommentDialog>().ToList())
                {
                    dialog.Controls.OfType<System.Windows.Forms.TextBox>().Single().Text = "Checked on site";
                    dialog.DialogResult = System.Windows.Forms.DialogResult.OK;
                }
            };
            System.Windows.Forms.Application.Idle += answer;
            try
            {
                new UIActions().ControlCommonAction("ReviewExplorerButton");
                new UIActions().ControlCommonAction("CommentExplorerButton");
            }
            finally
            {
                System.Windows.Forms.Application.Idle -= answer;
            }

            Assert.All(mails, mail => Assert.Contains("[Reviewed by Dana Reyes ", mail.Subject));
            Assert.All(mails, mail => Assert.Equal("Checked on site", Message.GetComment(mail.PropertyAccessor)));
        }

        /// <summary>The quick search of an open mail offers its subject without the reply prefix, its sender and the sender's domain.</summary>
        [Fact]
        public void TheQuickSearchMenuOffersTheSubjectSenderAndDomainOfTheOpenMail()
        {
            Connected("RE: Drawing revision C")[0].Display(Type.Missing);

            XElement menu = XElement.Parse(connect.OnGetSearchContentInspector(new Control("QuickSearchInspector", outlook.ActiveInspector())));

            Assert.Equal(XName.Get("menu", AddinStartTests.Ribbon2006), menu.Name);
            Assert.Equal(new[] { "Subject:\\\"Drawing revision C\\\"", "From:\\\"Ann Lee\\\"", "SenderEmailAddress:*example.com" },
                menu.Elements().Select(e => (string)e.Attribute("tag")));
        }

        /// <summary>Mail to a recipient the pattern matches is not offered for filing.</summary>
        [Fact]
        public void ThePromptSkipsMailToRecipientsOfThePattern()
        {
            Set("FilingPromptSkipOnRecipientPattern", "@partner\\.example$");
            MailItem[] mails = Connected("Site visit minutes", "Tender");
            mails[1].To = "bids@partner.example";

            Assert.False(UIActions.IsFilingDialogPromptExclude(mails[0]));
            Assert.True(UIActions.IsFilingDialogPromptExclude(mails[1]));
        }

        /// <summary>The quick-file menu reads the locations database, so its test runs with the other tests of that database.</summary>
        [Collection("StoresDb")]
        public class QuickFileMenu
        {
            /// <summary>The explorer's quick-file menu lists the location filed to last under the recently used ones.</summary>
            [Fact]
            public void ListsTheRecentLocations()
            {
                using (var addin = new AddinActionsTests())
                {
                    string guid = Guid.NewGuid().ToString();
                    StoresDatabase.SaveCollection("Quick " + guid, false, StoresDatabase.Store(guid, "Tenders", Directory.CreateDirectory(Path.Combine(addin.root, "Tenders")).FullName));
                    using (var stores = new Pellenex.ValvaRo.StoresDb.Stores())
                        stores.PinStore(guid);
                    File.SetLastWriteTimeUtc(Pellenex.ValvaRo.StoresDb.Stores.DatabasePath, DateTime.UtcNow.AddSeconds(1));
                    MailItem mail = addin.Connected("Site visit minutes")[0];
                    addin.outlook.ActiveExplorer().AddToSelection(mail);

                    XElement menu = XElement.Parse(addin.connect.OnGetDynamicContentExplorer(new Control("DynamicFileEmailsExplorer", addin.outlook.ActiveExplorer())));
                    // The retriever keeps the repository of its first lookup for the process; the suggestion tests build theirs on their own index.
                    typeof(global::ValvaRo.Suggestions.MailItemLocationRetriever).GetField("locationGuidRepository", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);

                    var recent = menu.Elements().SkipWhile(e => (string)e.Attribute("id") != "MenuSeparatorDynamicLastUsed").Skip(1).TakeWhile(e => e.Name.LocalName == "button");
                    Assert.Contains(recent, button => ((string)button.Attribute("id")).EndsWith(guid, StringComparison.Ordinal));
                }
            }

            /// <summary>A location picked from the explorer's quick-file menu gets each selected mail filed to it.</summary>
            [Fact]
            public void FilesEachSelectedMailToThePickedLocation()
            {
                using (var addin = new AddinActionsTests())
                {
                    string guid = Guid.NewGuid().ToString();
                    string folder = Directory.CreateDirectory(Path.Combine(addin.root, "Tenders")).FullName;
                    StoresDatabase.SaveCollection("Quick " + guid, false, StoresDatabase.Store(guid, "Tenders", folder));
                    foreach (MailItem mail in addin.Connected("Site visit " + guid, "Drawing " + guid))
                        addin.outlook.ActiveExplorer().AddToSelection(mail);

                    UIActions.OnQuickFileExplorerEmails(guid);
                    using (var processor = new Pellenex.ValvaRo.CacheFiler.Processor())
                    {
                        processor.CacheItems();
                        processor.FileItems(false, false);
                    }

                    Assert.Equal(new[] { "Drawing " + guid + ".msg", "Site visit " + guid + ".msg" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n));
                }
            }
        }
    }
}
