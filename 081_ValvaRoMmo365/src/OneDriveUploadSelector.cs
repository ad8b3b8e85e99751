using System;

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
        /// A json file with this many characters <b>or fewer</b> is uploaded with a simple PUT;
        /// more than this uses a resumable upload session.
        /// </summary>
        public const int SimpleUploadCutoffBytes = 3000000;

        /// <summary>
        /// Chooses the upload method for compact json, measured by character count.
        /// </summary>
        /// <param name="compactJson">The exact string that will be written — never a re-serialisation of the document.</param>
        /// <returns><see cref="UploadMethod.Simple"/> when at most <see cref="SimpleUploadCutoffBytes"/> characters; otherwise <see cref="UploadMethod.Resumable"/>.</returns>
        public static UploadMethod Select(string compactJson)
        {
            // The cutoff is compared with the string's character count, not its UTF-8 byte length,
            // so non-ASCII text can exceed 3000000 bytes and still use a simple upload.
            if (compactJson == null) { throw new ArgumentNullException("compactJson"); }

            // <= not <: exactly the cutoff is still a simple upload.
            if (compactJson.Length <= SimpleUploadCutoffBytes) { return UploadMethod.Simple; }

            return UploadMethod.Resumable;
        }
    }
}
