namespace Common.Utilities
{
    using System;

    /// <summary>
    /// Checks addresses before they are handed to the shell.
    /// </summary>
    public static class UriValidator
    {
        /// <summary>
        /// Returns the address of an absolute http or https URL; anything else is refused.
        /// </summary>
        public static string ValidateHttpUrl(string url, string paramName)
        {
            Uri uri = Parse(url, paramName);
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
            {
                throw new ArgumentException("Only http and https addresses are allowed.", paramName);
            }

            return uri.AbsoluteUri;
        }

        /// <summary>
        /// Returns an http(s) URL as <see cref="ValidateHttpUrl"/> does, and a file address
        /// (a rooted path) as given; any other scheme is refused.
        /// </summary>
        public static string ValidateUrl(string url, string paramName)
        {
            Uri uri = Parse(url, paramName);
            if (uri.IsFile)
            {
                return url;
            }

            return ValidateHttpUrl(url, paramName);
        }

        private static Uri Parse(string url, string paramName)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                throw new ArgumentNullException(paramName);
            }

            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                throw new ArgumentException("The address is not an absolute URL.", paramName);
            }

            return uri;
        }
    }
}
