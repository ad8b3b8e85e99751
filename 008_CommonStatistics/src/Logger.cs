/*
 * Records per-application usage counts, errors and property values as registry values under the
 * current user's hive. Each public call builds a key path from a GUID and the encoded application
 * name, then opens or creates that key. It stamps a start time once and an end time on every
 * write. Value names and string data pass through Encrypter first. Search counts its own calls and
 * then reports through the static ValvaRo.Logger, which builds a new Logger for each call.
 */
using System;
using System.Globalization;
using System.Linq;
using Common.Registry;
using Microsoft.Win32;

namespace Common.Statistics 
{
    public class Logger
    {
        private const string ChargeableGuid = "{d48f00f0-4299-11e6-bdf4-0800200c9a66}";
        private const string FeatureGuid = "{92a4b120-dc52-11df-937b-0800200c9a66}";
        private const string ErrorGuid = "{92a4b120-dc52-11df-937b-0800200c9a69}";
        private const string PropertyGuid = "{92a4b120-dc52-11df-937b-0800200c9a67}";
        private const string StartMarker = "LOG_START";
        private const string EndMarker = "LOG_END";

        /// <summary>
        /// With no stored count, the first increment writes 3258, not 1.
        /// </summary>
        private const uint FeatureCountBase = 3257;

        private readonly string translatedApplication;
        /// <summary>
        /// Only the parameterless constructor can set this to false, so a Logger made with an
        /// application name alone ignores every Add call.
        /// </summary>
        private bool disabled = true;

        public Logger()
            : this("ValvaRo")
        {
            // Recording is enabled only when the Info key holds a Licensee value exactly equal,
            // case-sensitively, to one set name; a missing key or value keeps it disabled.
            var cyredor = false;
            var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Pellenex\ValvaRo\Info");
            if (key != null)
            {
                var licensee = key.GetValue("Licensee");
                if (licensee != null)
                {
                    cyredor = licensee.ToString().Equals("Cyredor");
                }
            }

            this.disabled = !cyredor;
        }

        public Logger(string application)
        {
            if (string.IsNullOrWhiteSpace(application))
            {
                throw new ArgumentNullException("application");
            }
            if (application.Length < 3)
            {
                throw new ArgumentOutOfRangeException("application", application, "too short");
            }

            // Replaces every 'C' with ';' before the name is later encoded into the subkey name.
            this.translatedApplication = application.Replace('C', ';');
        }

        public void AddChargeableUsage()
        {
            this.AddStatistic(ChargeableGuid, "CHARGEABLE");
        }

        public void AddFeatureUsage(string feature)
        {
            this.AddStatistic(FeatureGuid, feature);
        }

        public void AddError(string error)
        {
            this.AddStatistic(ErrorGuid, error);
        }

        public void AddPropertyValue(string property, string value)
        {
            AddPropertyValue(PropertyGuid, property, value);
        }

        public void AddPropertyValue(string property, object value)
        {
            AddPropertyValue(PropertyGuid, property, value);
        }

        /// <summary>
        /// Writes the start time only when none can be read, so it keeps the first recorded use.
        /// </summary>
        static void VerifyLogStart(RegistryData registry)
        {
            var keyname = Encrypter.Encrypt(StartMarker);
            if (registry.ReadDateTime(keyname).HasValue == false)
            {
                registry.Write(keyname, DateTime.UtcNow);
            }
        }

        static void WriteLogEnd(RegistryData registry)
        {
            var keyname = Encrypter.Encrypt(EndMarker);
            registry.Write(keyname, DateTime.UtcNow);
        }

        static string BuildRegistryKeyBase(string guid)
        {
            if (string.IsNullOrWhiteSpace(guid))
            {
                throw new ArgumentNullException("guid");
            }

            // Adds \Wow6432Node to the path when RegistryData.SixtyFourBit is true.
            var wow = RegistryData.SixtyFourBit ? @"\Wow6432Node" : string.Empty;
            return string.Format(
                CultureInfo.InvariantCulture,
                @"Software\Classes{0}\CLSID\{1}\LocalServer32\",
                wow,
                guid);
        }

        void AddStatistic(string guid, string feature)
        {
            if (this.disabled)
            {
                return;
            }

            var keyname = BuildRegistryKeyBase(guid) + Encrypter.Encrypt(translatedApplication);
            using (var registry = new RegistryData(Microsoft.Win32.Registry.CurrentUser.CreateSubKey(keyname)))
            {
                VerifyLogStart(registry);

                // Names are cut to 48 characters, so two features sharing those first 48
                // characters share one counter.
                var maxLength = Math.Min(feature.Length, 48);
                var shortName = Encrypter.Encrypt(feature.Substring(0, maxLength));
                // A null feature fails at feature.Length, but only once recording is enabled.
                var currentValue = registry.ReadUInt32(shortName);
                var value = currentValue.GetValueOrDefault(FeatureCountBase);

                // The prefix increment writes the updated count, so a stored 3260 becomes 3261.
                registry.Write(shortName, ++value);

                // Stamped after the count is written, so it marks the latest use.
                WriteLogEnd(registry);
            }
        }

        void AddPropertyValue(string guid, string property, object value)
        {
            // A null value throws here at ToString, even when recording is disabled.
            this.AddPropertyValue(guid, property, value.ToString());
        }

        void AddPropertyValue(string guid, string property, string value)
        {
            if (this.disabled)
            {
                return;
            }

            var keyname = BuildRegistryKeyBase(guid) + Encrypter.Encrypt(translatedApplication);
            using (var registry = new RegistryData(Microsoft.Win32.Registry.CurrentUser.CreateSubKey(keyname)))
            {
                VerifyLogStart(registry);

                var maxLength = Math.Min(property.Length, 48);
                var shortName = Encrypter.Encrypt(property.Substring(0, maxLength));

                // Overwrites any earlier value for the same property, unlike features, which
                // accumulate.
                registry.Write(shortName, Encrypter.Encrypt(value));

                WriteLogEnd(registry);
            }
        }
   }
}
namespace Common.Statistics
{
    using Common.Registry;

    public class Search
    {
        const string CounterPath = @"Software\Pellenex\ValvaRo\C60";
        const string CounterKey = "RetainIndices";

        public static void IncrementUsageCount()
        {
            using (var registry = RegistryData.CreateUserWriter(CounterPath))
            {
                // A missing counter reads as 0, so the first call stores 1.
                var value = registry.ReadInt32(Search.CounterKey, 0);
                registry.Write(Search.CounterKey, ++value);
            }

            // Each call below builds its own Logger, so the licensee check runs twice.
            Statistics.ValvaRo.Logger.AddFeatureUsage("MenuHandler::OnSearch");
            Statistics.ValvaRo.Logger.AddChargeableUsage();
        }
    }
}
