using System;
using System.IO;
using System.Text;
using Common.Registry;
using Microsoft.Win32;
using Xunit;

namespace ValvaRo.Tests
{
    public class RegistryTests
    {
        // The key the product writes mirrored settings to (036's NowMode bootstrap).
        private const string Mirror = @"Software\brineLix\ValvaRo\EmailSettingsCfg Mirror";

        private static void Remove(params string[] names)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(Mirror))
            {
                foreach (var name in names)
                    key.DeleteValue(name, false);
            }
        }

        [Fact]
        public void SettingMirroredByTheProductIsReadThroughUserSettings()
        {
            var tenant = "t" + Guid.NewGuid().ToString("N");
            try
            {
                RegistryData.CreateUserWriter(Mirror).Write("NowModeTenant", tenant);
                Assert.Equal(tenant, UserSettings.NowModeTenant);
            }
            finally
            {
                Remove("NowModeTenant");
            }

            Assert.Equal(string.Empty, UserSettings.NowModeTenant);
        }

        [Fact]
        public void LockedSettingIsReadAndReportedLocked()
        {
            try
            {
                // A locked line keeps the file's "*" marker in its mirrored name.
                RegistryData.CreateUserWriter(Mirror).Write("*FileAttachmentsOnly", "0");
                Assert.False(UserSettings.FileAttachmentsOnly);
                Assert.True(UserSettings.LockFileAttachmentsOnly);

                Remove("*FileAttachmentsOnly");
                RegistryData.CreateUserWriter(Mirror).Write("FileAttachmentsOnly", "0");
                Assert.False(UserSettings.FileAttachmentsOnly);
                Assert.False(UserSettings.LockFileAttachmentsOnly);
            }
            finally
            {
                Remove("*FileAttachmentsOnly", "FileAttachmentsOnly");
            }
        }

        [Fact]
        public void AfterFilingOptionFallsBackToTheLegacyValueThenToMove()
        {
            try
            {
                Remove("AfterFilingOption", "DeleteOriginalMsg");
                Assert.Equal("Move", UserSettings.AfterFilingOption);

                RegistryData.CreateUserWriter(Mirror).Write("DeleteOriginalMsg", "1");
                Assert.Equal("Delete", UserSettings.AfterFilingOption);

                RegistryData.CreateUserWriter(Mirror).Write("AfterFilingOption", "Move");
                Assert.Equal("Move", UserSettings.AfterFilingOption);
            }
            finally
            {
                Remove("AfterFilingOption", "DeleteOriginalMsg");
            }
        }

        [Fact]
        public void WriteConfigSettingKeepsTheLineMarkersAndAppendsANewKey()
        {
            var saved = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var cfg = Path.Combine(root, "Pellenex", "ValvaRo", "EmailFiling.cfg");
            Directory.CreateDirectory(Path.GetDirectoryName(cfg));
            File.WriteAllLines(cfg, new[] { "#*NowModeTenant=old", "Other=1" }, Encoding.Unicode);
            try
            {
                // Mono takes ApplicationData from XDG_CONFIG_HOME.
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", root);
                UserSettings.WriteConfigSetting("nowmodetenant", "new");
                UserSettings.WriteConfigSetting("Added", "x");
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", saved);
            }

            Assert.Equal(new[] { "#*nowmodetenant=new", "Other=1", "Added=x" }, File.ReadAllLines(cfg, Encoding.Unicode));
            Directory.Delete(root, true);
        }

        [Fact]
        public void SearchCountIsKeptAcrossCalls()
        {
            const string counter = @"Software\Pellenex\ValvaRo\C60";
            int Count() => (int?)Registry.CurrentUser.OpenSubKey(counter)?.GetValue("RetainIndices") ?? 0;

            var before = Count();
            global::Common.Statistics.Search.IncrementUsageCount();
            global::Common.Statistics.Search.IncrementUsageCount();
            Assert.Equal(before + 2, Count());
        }
    }
}
