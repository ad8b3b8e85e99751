/*
 * Reads the cookies that WinINet holds for a URL, including HttpOnly ones, as one header-style
 * string, or returns null when both reads fail.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ValvaRo.AuthenticationUI
{
    static class CookieReader
    {
        /// <summary>
        /// Flag asking InternetGetCookieEx to include HttpOnly cookies in the returned string.
        /// </summary>
        private const int INTERNET_COOKIE_HTTPONLY = 0x00002000;
        public static string GetCookie(string url)
        {
            int dataSize = 512;
            StringBuilder cookieData = new StringBuilder(dataSize);
            // The first call uses a 512-character buffer; on failure, dataSize holds the size
            // written back by the call, and that sizes one retry.
            if (!NativeMethods.InternetGetCookieEx(url, null, cookieData, ref dataSize, INTERNET_COOKIE_HTTPONLY, IntPtr.Zero))
            {
                if (dataSize < 0)
                    return null;
                cookieData = new StringBuilder(dataSize);
                if (!NativeMethods.InternetGetCookieEx(url, null, cookieData, ref dataSize, INTERNET_COOKIE_HTTPONLY, IntPtr.Zero))
                    return null;
            }
            return cookieData.ToString();
        }

        static class NativeMethods
        {
            [DllImport("wininet.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern bool InternetGetCookieEx(string url, string cookieName, StringBuilder cookieData, ref int size, Int32 flags, IntPtr pReserved);
        }
    }
}
