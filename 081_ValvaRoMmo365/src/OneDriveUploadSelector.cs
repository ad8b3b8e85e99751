using System;
using System.Text;

namespace ValvaRo.Mmo365
{
    /// <summary>
    /// Which OneDrive PUT an upload should use.
    /// </summary>
    public enum UploadMethod
    {
        /// <summary>One PUT of the whole file.</summary>
        Simple = 0,

        /// <summary>Resumable session upload.</summary>
        Resumable = 1
    }

    /// <summary>
    /// Picks <see cref="UploadMethod.Simple"/> vs <see cref="UploadMethod.Resumable"/>.
    /// </summary>
    public static class OneDriveUploadSelector
    {
        /// <summary>
        /// A json file with this many UTF-8 bytes <b>or fewer</b> is uploaded with a simple PUT;
        /// more than this uses a resumable upload session.
        /// </summary>
        public const int SimpleUploadCutoffBytes = 3000000;

        /// <summary>
        /// Chooses the upload method for compact json, measured by its UTF-8 byte length.
        /// </summary>
        /// <param name="compactJson">The exact string that will be written — never a re-serialisation of the document.</param>
        /// <returns><see cref="UploadMethod.Simple"/> when at most <see cref="SimpleUploadCutoffBytes"/> bytes; otherwise <see cref="UploadMethod.Resumable"/>.</returns>
        public static UploadMethod Select(string compactJson)
        {
            if (compactJson == null) { throw new ArgumentNullException("compactJson"); }

            // <= not <: exactly the cutoff is still a simple upload.
            if (Encoding.UTF8.GetByteCount(compactJson) <= SimpleUploadCutoffBytes) { return UploadMethod.Simple; }

            return UploadMethod.Resumable;
        }
    }
}
