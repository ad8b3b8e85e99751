using System;
using System.Collections.Generic;

namespace ValvaRo.Mmo365
{
    /// <summary>
    /// Outcome of a PushLocations attempt.
    /// </summary>
    public sealed class PushResult
    {
        public bool Success { get; }

        /// <summary>
        /// File names uploaded to OneDrive, e.g. "valvaro-desktop-locations.json".
        /// Empty when <see cref="Success"/> is false or no bucket changed.
        /// </summary>
        public IReadOnlyList<string> UploadedFiles { get; }

        /// <summary>
        /// The exception that aborted the push, or null on success.
        /// </summary>
        public Exception Failure { get; }

        /// <summary>
        /// No checks are made here; the coordinator passes a null failure and an empty, never null,
        /// file list on success.
        /// </summary>
        public PushResult(bool success, IReadOnlyList<string> uploadedFiles, Exception failure)
        {
            Success = success;
            UploadedFiles = uploadedFiles;
            Failure = failure;
        }
    }
}
