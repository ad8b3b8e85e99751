using System;
using System.Text;
using Microsoft.Win32;
using Xunit;

namespace ValvaRo.Tests
{
    public class ResiliencyTests : IDisposable
    {
        private const string AddinKey = @"Software\Microsoft\Office\Outlook\Addins\ValvaRo";
        private const string DisabledKey = @"Software\Microsoft\Office\16.0\Outlook\Resiliency\DisabledItems";
        private const string Mirror = @"Software\brineLix\ValvaRo\EmailSettingsCfg Mirror";
        private readonly string disabledName = Guid.NewGuid().ToString("N");
        private readonly string otherName = Guid.NewGuid().ToString("N");

        public ResiliencyTests()
        {
            // Office's record of a disabled add-in: UTF-16 text naming it, and LoadBehavior off.
            Registry.CurrentUser.CreateSubKey(AddinKey).SetValue("LoadBehavior", 2, RegistryValueKind.DWord);
            using (var disabled = Registry.CurrentUser.CreateSubKey(DisabledKey))
            {
                disabled.SetValue(this.disabledName, Encoding.Unicode.GetBytes(@"C:\Program Files\ValvaRo\ValvaRo.dll" + "\0ValvaRo"), RegistryValueKind.Binary);
                disabled.SetValue(this.otherName, Encoding.Unicode.GetBytes(@"C:\Other\Other.dll"), RegistryValueKind.Binary);
            }
        }

        public void Dispose()
        {
            using (var mirror = Registry.CurrentUser.CreateSubKey(Mirror))
                mirror.DeleteValue("DisableResiliency", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Office\Outlook\Addins\ValvaRo", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Office\Outlook\Addins\ValvaRo.Managed", false);
            foreach (var version in new[] { "15.0", "16.0" })
            {
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Office\" + version + @"\Outlook\Resiliency", false);
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Policies\Microsoft\Office\" + version + @"\Outlook\Resiliency", false);
            }
        }

        private static void RunOnce()
        {
            typeof(ValvaRo.Resiliency.ResiliencyLogger).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "once" } });
        }

        [Fact]
        public void OnePassReEnablesTheDisabledAddin()
        {
            RunOnce();

            Assert.Equal(3, Registry.CurrentUser.OpenSubKey(AddinKey).GetValue("LoadBehavior"));
            var disabled = Registry.CurrentUser.OpenSubKey(DisabledKey);
            Assert.Null(disabled.GetValue(this.disabledName));
            Assert.NotNull(disabled.GetValue(this.otherName));
        }

        [Fact]
        public void DisableResiliencySettingLeavesTheAddinDisabled()
        {
            Registry.CurrentUser.CreateSubKey(Mirror).SetValue("DisableResiliency", "1");

            RunOnce();

            Assert.Equal(2, Registry.CurrentUser.OpenSubKey(AddinKey).GetValue("LoadBehavior"));
            Assert.NotNull(Registry.CurrentUser.OpenSubKey(DisabledKey).GetValue(this.disabledName));
        }
    }
}
