/*
 * Mirrors each printable ASCII byte from 33 to 126 across that range (159 minus code), so 'A' (65)
 * becomes '^' (94) and applying it twice restores the text.
 */
using System.Text;

namespace Common.Statistics
{
    internal static class Encrypter
    {
        public static string Encrypt(string value)
        {
            var ascii = new ASCIIEncoding();
            var plain = ascii.GetBytes(value);

            for (var i = 0; i < plain.Length; i++)
            {
                var character = plain[i];
                // Spaces, control bytes and characters ASCIIEncoding replaced with '?' fall
                // outside this range and stay unchanged.
                if (character >= 33 && character <= 126)
                {
                    plain[i] = (byte)(159 - character);
                }
            }

            return ascii.GetString(plain);
        }
    }
}
