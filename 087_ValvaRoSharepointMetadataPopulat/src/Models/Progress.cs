/*
 * Three timestamps plus ShallowCopy; because DateTime is a value type, a copy can change freely
 * without touching the original.
 */
using System;

namespace ValvaRo.Sharepoint.MetadataPopulator.Models
{
    public class Progress
    {
        public DateTime StartLastModifiedTime { get; set; }
        public DateTime CurrentLastModifiedTime { get; set; }
        public DateTime EndLastModifiedTime { get; set; }

        public Progress ShallowCopy()
        {
            return (Progress)MemberwiseClone();
        }
    }
}
