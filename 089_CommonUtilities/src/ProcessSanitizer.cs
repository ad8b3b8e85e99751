namespace Common.Utilities
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Checks paths and arguments before they are handed to Process.Start.
    /// </summary>
    public static class ProcessSanitizer
    {
        // Characters that end or break out of a quoted command-line argument or a shell path.
        private static readonly char[] ForbiddenPathChars = { '"', '<', '>', '|', '*', '?' };

        /// <summary>
        /// Returns the path when it names a file or folder and nothing more: not empty, no
        /// control or shell characters, no ".." segment.
        /// </summary>
        public static string SanitizeFilePath(string path, string paramName)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException(paramName);
            }

            if (path.Any(char.IsControl) || path.IndexOfAny(ForbiddenPathChars) >= 0 || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
            {
                throw new ArgumentException("The path contains characters that are not allowed.", paramName);
            }

            if (path.Split('\\', '/').Any(segment => segment.Trim() == ".."))
            {
                throw new ArgumentException("The path must not leave its folder.", paramName);
            }

            return path;
        }

        /// <summary>
        /// As <see cref="SanitizeFilePath(string, string)"/>, and the file must have one of the
        /// given extensions.
        /// </summary>
        public static string SanitizeFilePath(string path, string[] allowedExtensions, string paramName)
        {
            string sanitized = SanitizeFilePath(path, paramName);
            string extension = Path.GetExtension(sanitized);
            if (allowedExtensions == null || !allowedExtensions.Any(allowed => string.Equals(allowed, extension, StringComparison.OrdinalIgnoreCase)))
            {
                throw new ArgumentException("The file type is not allowed: " + extension, paramName);
            }

            return sanitized;
        }

        /// <summary>
        /// Returns the argument so that, written between double quotes on a command line, it
        /// reaches the program as the same text: quotes and the backslashes before them (or
        /// before the closing quote) are escaped. Control characters are refused.
        /// </summary>
        public static string SanitizeArgument(string argument, string paramName)
        {
            if (argument == null)
            {
                throw new ArgumentNullException(paramName);
            }

            if (argument.Any(char.IsControl))
            {
                throw new ArgumentException("The argument contains control characters.", paramName);
            }

            StringBuilder result = new StringBuilder(argument.Length);
            int backslashes = 0;
            foreach (char c in argument)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }

                if (c == '"')
                {
                    result.Append('\\', (backslashes * 2) + 1);
                }
                else
                {
                    result.Append('\\', backslashes);
                }

                backslashes = 0;
                result.Append(c);
            }

            result.Append('\\', backslashes * 2);
            return result.ToString();
        }
    }
}
