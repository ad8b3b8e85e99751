using System;
using System.Linq;
using Common.Registry;
using Microsoft.Win32;
using Pellenex.ValvaRo.ConsoleUI.Model;
using Xunit;

namespace ValvaRo.Tests
{
    /// <summary>The dashboard (085): the locations its Copy/Move picker offers.</summary>
    [Collection("StoresDb")]
    public class ConsoleUITests
    {
        [Fact]
        public void ThePickerLeavesOutTheProtocolsAnAdminDisabled()
        {
            string file = Guid.NewGuid().ToString(), pw = Guid.NewGuid().ToString(), json = Guid.NewGuid().ToString();
            StoresDatabase.SaveCollection("Dashboard", false,
                StoresDatabase.Store(file, "Plans", @"D:\Plans"),
                StoresDatabase.Store(pw, "Drawings", @"Pw:\\pw\Drawings"),
                StoresDatabase.Store(json, "Cloud", "Json:{\"site\":\"https://contoso.sharepoint.com/sites/A\",\"library_urn\":\"Docs\",\"folder\":\"X\"}"));
            using (var mirror = Registry.CurrentUser.CreateSubKey(MirroredSettings.MirrorPath))
                mirror.SetValue("DisableFilingProtocols", "PW; JSON");
            try
            {
                ConsoleLocationManager.Instance.Refresh();
                var offered = ConsoleLocationManager.Instance.AllLocations.Select(location => location.Guid).ToList();

                Assert.Contains(file, offered);
                Assert.DoesNotContain(pw, offered);
                Assert.DoesNotContain(json, offered);
            }
            finally
            {
                using (var mirror = Registry.CurrentUser.OpenSubKey(MirroredSettings.MirrorPath, true))
                    mirror?.DeleteValue("DisableFilingProtocols", false);
            }
        }
    }
}
