using System;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using Pellenex.ValvaRo.Preferences.Enums;
using Pellenex.ValvaRo.Preferences.IO;
using Pellenex.ValvaRo.Preferences.Model;
using Xunit;

namespace ValvaRo.Tests
{
    /// <summary>
    /// The preferences' settings files and registry values, through the page models as the
    /// preferences window binds them (its WPF views do not load under Mono).
    /// </summary>
    public class PreferencesTests : IDisposable
    {
        private const string PellenexKey = @"Software\Pellenex\ValvaRo";
        private const string BrinelixKey = @"Software\brineLix\ValvaRo";

        private readonly string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly string savedConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        private readonly object savedMaster = Read(PellenexKey, "Master Config Folder");
        private readonly object savedLastUsed = Read(BrinelixKey, "last used Admin Preferences file");

        public PreferencesTests()
        {
            // Mono takes ApplicationData (the user's EmailFiling.cfg) from XDG_CONFIG_HOME.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", root);
            Directory.CreateDirectory(Path.Combine(root, "Pellenex", "ValvaRo"));
            Registry.CurrentUser.CreateSubKey(PellenexKey).Close();
            Registry.CurrentUser.CreateSubKey(BrinelixKey).Close();
            Communicator.PreferenceCommunicator.UnregisterAllMessages();
        }

        public void Dispose()
        {
            ExeMode.IsAdmin = false;
            Communicator.PreferenceCommunicator.UnregisterAllMessages();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", savedConfigHome);
            Restore(PellenexKey, "Master Config Folder", savedMaster);
            Restore(BrinelixKey, "last used Admin Preferences file", savedLastUsed);
            Directory.Delete(root, true);
        }

        private static object Read(string key, string name)
        {
            using (var k = Registry.CurrentUser.OpenSubKey(key))
                return k?.GetValue(name);
        }

        private static void Restore(string key, string name, object value)
        {
            using (var k = Registry.CurrentUser.CreateSubKey(key))
            {
                if (value == null) k.DeleteValue(name, false);
                else k.SetValue(name, value);
            }
        }

        private string UserFile => Path.Combine(root, "Pellenex", "ValvaRo", "EmailFiling.cfg");

        /// <summary>Starts the preferences as Manager.Show does and loads the given file lines.</summary>
        private string Open(bool admin, params string[] lines)
        {
            ExeMode.IsAdmin = admin;
            RegistrySettings.Initialize();
            Settings.Initialize();
            string file = UserFile;
            if (admin)
            {
                file = Path.Combine(root, "AdminEmailFiling.cfg");
                Settings.SetConfigFilePath(file);
            }

            File.WriteAllLines(file, lines, Encoding.Unicode);
            Settings.Load();
            return file;
        }

        private static string[] Saved(string file) => File.ReadAllLines(file);

        [Fact]
        public void UserFileValuesAndLocksReachThePageModel()
        {
            Open(false, "AllowHuddleFiling=1", "*HuddleEmailsFolderName=Project mail");

            var huddle = new HuddlePreferencesModel();
            Assert.Equal("1", huddle.AllowHuddleFiling.Value);
            Assert.True(huddle.AllowHuddleFiling.IsEnabled);
            Assert.Equal("Project mail", huddle.HuddleEmailsFolderName.Value);
            Assert.False(huddle.HuddleEmailsFolderName.IsEnabled);
            Assert.Equal("0", huddle.DiscoverHuddleLocations.Value);
        }

        [Fact]
        public void PageModelChangeIsSavedToTheUserFileAndReadBack()
        {
            string file = Open(false, "*MaxDaysInboxFolderItems=60", "MoveOldInboxFolderItems=0");

            var inbox = new DeleteFiledInboxGroup();
            inbox.IsMoveOldItems = true;
            Settings.Save(Settings.ConfigFilePath);

            var lines = Saved(file);
            Assert.Contains("MoveOldInboxFolderItems=1", lines);
            Assert.Contains("*MaxDaysInboxFolderItems=60", lines);
            Assert.DoesNotContain(lines, l => l.StartsWith("#"));

            Settings.Load();
            Assert.True(new DeleteFiledInboxGroup().IsMoveOldItems);
        }

        [Fact]
        public void SharedFolderChosenOnTheFilingPageIsWrittenToTheRegistryOnSave()
        {
            Open(false, "AllowQeepFiling=0");
            string shared = Path.Combine(root, "shared");

            new GeneralFilingPreferencesModel().ConfigFolderPath = shared;
            Settings.Save(Settings.ConfigFilePath);

            Assert.Equal(shared, Read(PellenexKey, "Master Config Folder"));
        }

        [Fact]
        public void AdminSaveMarksChangedLinesForUpdateAndStampsTheTime()
        {
            string file = Open(true, "#*SendLinkFont=Arial", "SendLinkFontSize=10", "AdminUpdateDateTime=0");
            Assert.Equal(file, Read(BrinelixKey, "last used Admin Preferences file"));

            var font = new SendLinkFontGroup();
            Assert.True(font.IsLocked);
            font.SelectedFontSize = "12";
            Settings.Save(file);

            var lines = Saved(file);
            Assert.Contains("#*SendLinkFont=Arial", lines);
            Assert.Contains("#*SendLinkFontSize=12", lines);
            long stamp = long.Parse(lines.Single(l => l.StartsWith("AdminUpdateDateTime=")).Split('=')[1]);
            Assert.True(stamp > 1500000000);
        }

        [Fact]
        public void FileChangedSinceReadingAsksToReloadOrOverwriteInsteadOfSaving()
        {
            string file = Open(false, "AllowQeepFiling=0");
            File.SetLastWriteTimeUtc(file, DateTime.UtcNow.AddMinutes(5));
            bool asked = false;
            Action<object> ask = p => asked = true;
            Communicator.PreferenceCommunicator.Register(MediatorMessage.CreateReloadOrOverwriteView, ask);

            new QeepPreferencesModel().AllowQeepFiling.Value = "1";
            Settings.SaveSettings(file);

            Assert.True(asked);
            Assert.Equal(new[] { "AllowQeepFiling=0" }, Saved(file));
            GC.KeepAlive(ask);
        }

        [Fact]
        public void LegacyDeleteOriginalMsgGivesTheAfterFilingOptionThatIsSaved()
        {
            string file = Open(false, "*DeleteOriginalMsg=0");

            var afterFiling = new DependentAfterFilingOptions();
            Assert.Equal("AddFileStamp", afterFiling.SelectedAfterFilingOption);
            Assert.False(afterFiling.AfterFilingOption.IsEnabled);

            Settings.Save(file);
            Assert.Contains("*AfterFilingOption=AddFileStamp", Saved(file));
        }

        [Fact]
        public void LineWithoutEqualsStopsReadingTheLinesAfterIt()
        {
            Open(false, "AllowQeepFiling=1", "not a setting", "AllowHuddleFiling=1");

            Assert.Equal("1", new QeepPreferencesModel().AllowQeepFiling.Value);
            Assert.Equal("0", new HuddlePreferencesModel().AllowHuddleFiling.Value);
        }

        [Fact]
        public void ValueContainingEqualsIsReadWholeAndSavedBack()
        {
            string file = Open(false, "HuddleEmailsFolderName=Mail=Filed=2024");

            Assert.Equal("Mail=Filed=2024", new HuddlePreferencesModel().HuddleEmailsFolderName.Value);
            Settings.Save(file);
            Assert.Contains("HuddleEmailsFolderName=Mail=Filed=2024", Saved(file));
        }

        [Fact]
        public void DropFoldersPrefixLosesItsQuotesOnReadAndGetsThemBackOnSave()
        {
            string file = Open(false, "DropFoldersPrefix=\"> \"");

            Assert.Equal("> ", FinalData.DropFoldersPrefix.Value);
            Settings.Save(file);
            Assert.Contains("DropFoldersPrefix=\"> \"", Saved(file));
        }

        [Fact]
        public void ReloadingAnotherFileShowsItsDefaultsNotTheEditsMadeBefore()
        {
            Open(false, "AllowQeepFiling=0");
            new HuddlePreferencesModel().HuddleClientId.Value = "edited";

            string other = Path.Combine(root, "other.cfg");
            File.WriteAllLines(other, new[] { "AllowQeepFiling=1" }, Encoding.Unicode);
            Settings.ReloadSettings(other);

            Assert.Equal(string.Empty, new HuddlePreferencesModel().HuddleClientId.Value);
            Assert.Equal("1", new QeepPreferencesModel().AllowQeepFiling.Value);
        }

        [Fact]
        public void FixedTextEnteredForAPatternIsAppendedAfterTheChosenTokens()
        {
            Open(false, "AttFilenamePattern=");
            var model = new NamingPatternFabricatorModel(PatternPage.Attachments);
            FixedTextWindowCaller asked = null;
            // Plays the FixedText window: answers on the key the page model listens to.
            Action<object> window = p =>
            {
                asked = (FixedTextWindowCaller)p;
                Communicator.PreferenceCommunicator.NotifyColleagues("AddEnteredFixedText_" + asked.Name, "-draft");
            };
            Communicator.PreferenceCommunicator.Register("ShowFixedTextWindow_Attachments", window);

            model.AddItem(model.FormatItems.First(i => i.PatternId == "%Subject%"));
            model.AddItem(model.FormatItems.First(i => i.PatternId == "%FixedText%"));

            Assert.Equal("Attachments", asked.Name);
            Assert.Equal("%Subject%-draft", FinalData.AttFileNamePattern.Value);
            Assert.Equal("A Sample Subject-draft", model.Preview);
            GC.KeepAlive(window);
        }

        [Fact]
        public void PagesBehindTheLicenceGateAreNotListed()
        {
            var pages = new SettingPages();
            pages.Generate();

            Assert.NotNull(pages[SettingPage.LicencingPreferences]);
            Assert.Null(pages[SettingPage.UpdatesPreferences]);
            Assert.Null(pages[SettingPage.ViewPointpreferences]);
        }

        [Fact]
        public void LicencePageShowsTheRecordedLicenceType()
        {
            object saved = Read(PellenexKey + @"\Info", "LicType");
            try
            {
                Restore(PellenexKey + @"\Info", "LicType", "network");
                Assert.Equal("network", new LicencePreferencesModel().LicenceType);
            }
            finally
            {
                Restore(PellenexKey + @"\Info", "LicType", saved);
            }
        }

        [Fact]
        public void AnAdvancedPageIsFoundByItsDescription()
        {
            const string mirror = global::Common.Registry.MirroredSettings.MirrorPath;
            object saved = Read(mirror, "AllowAdminPreferencesWindow");
            try
            {
                Restore(mirror, "AllowAdminPreferencesWindow", "1");
                var pages = new SettingPages();
                pages.Generate();

                Assert.Equal("Advanced Filename Attachment", pages[SettingPage.AdvancedAttachment]?.Name);
            }
            finally
            {
                Restore(mirror, "AllowAdminPreferencesWindow", saved);
            }
        }
    }
}
