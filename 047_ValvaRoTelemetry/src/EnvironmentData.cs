/*
 * Reads Windows version details and Office Click-to-Run settings from HKEY_LOCAL_MACHINE and packs
 * them into two plain property bags. Each property comes from one registry lookup. The lookup
 * helpers catch every exception and return null instead, so a machine without Click-to-Run, or a
 * value of an unexpected type, just leaves that field null. The telemetry client reads both bags
 * when it builds its global context and turns each null into "unknown".
 */
using Microsoft.Win32;

namespace ValvaRo.Telemetry
{
    // Windows OS + Office info gathering

    public class EnvironmentData
    {
        public class Win
        {
            public string productName { get; set; }
            public string currentBuild { get; set; }
            public string releaseId { get; set; }
            /// <summary>
            /// Nullable because UBR is read as an integer and stays null when the value is absent
            /// or is not stored as a DWORD.
            /// </summary>
            public int? ubr { get; set; }
        }

        public class Outlook
        {
            // Outlook Registry Info
            
            public string ctrPlatform { get; set; } // CTR installation platform (x64 / x86)
            public string ctrVersion { get; set; } // VersionToReport
            public string ctrUpdateChannel { get; set; } // UpdateChannel channel identifier
            public string ctrProductReleaseIds { get; set; } // ProductReleaseIds
            public string ctrClientCulture { get; set; } // ClientCulture
        }


        public static Win getWinData()
        {
            return
            new Win()
            {
                productName = getStringRegistryValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName"),
                currentBuild = getStringRegistryValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentBuild"),
                releaseId = getStringRegistryValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ReleaseId"),
                ubr = getIntRegistryValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "UBR")
            };
        }

        public static Outlook getOutlookData()
        {
            return
            new Outlook()
            {
                ctrPlatform = getStringRegistryValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Office\ClickToRun\Configuration", "Platform"),
                ctrVersion = getStringRegistryValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Office\ClickToRun\Configuration", "VersionToReport"),
                ctrUpdateChannel = getStringRegistryValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Office\ClickToRun\Configuration", "UpdateChannel"),
                ctrProductReleaseIds = getStringRegistryValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Office\ClickToRun\Configuration", "ProductReleaseIds"),
                ctrClientCulture = getStringRegistryValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Office\ClickToRun\Configuration", "ClientCulture"),
             };
        }

        private static string getStringRegistryValue(string key, string name)
        {
            // Null also serves as GetValue's default, so a missing value comes back as null, as
            // does a missing key. ToString then throws, and the empty catch leaves null as the
            // result.
            string value =  null;
            try
            {
                value = Registry.GetValue(key, name, value).ToString();
            }
            catch
            {
            }

            return value;
        }
        private static int? getIntRegistryValue(string key, string name)
        {
            int? value = null;
            try
            {
                // A REG_DWORD comes back boxed as int. A null, or any other type such as a string,
                // makes the unboxing cast throw, so the method returns null.
                value = (int)Registry.GetValue(key, name, value);
            }
            catch
            {
            }

            return value;
        }
    }
}
