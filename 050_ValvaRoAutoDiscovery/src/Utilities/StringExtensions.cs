/*
 * Adds a Contains that takes a StringComparison; a null source gives false, because null >= 0
 * evaluates to false.
 */
using System;

namespace ValvaRo.AutoDiscovery.Utilities
{
    public static class StringExtensions
    {
        public static bool Contains(this string source, string toCheck, StringComparison stringComparison)
        {
            return source?.IndexOf(toCheck, stringComparison) >= 0;
        }
    }
}
