/*
 * Adds an empty public constructor to the generated settings class.
 */
using System.Windows;

namespace ValvaRo.BatchCloudFiler.Properties
{
    internal sealed partial class Settings
    {
        /// <summary>
        /// The shared synchronized Default instance is created through this constructor.
        /// </summary>
        public Settings()
        {
        }
    }
}
