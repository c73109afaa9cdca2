/*
 * Small helpers for console logging and for decoding base64 text into a UTF-8 string.
 */
using System;
using System.Text;

namespace CymeTro
{
    public static class Utils
    {
        public static void Log(string message) => Console.WriteLine(message);

        // Also takes the URL-safe alphabet ('-' for '+', '_' for '/') and missing '=' padding.
        public static string Base64Decode(string base64)
        {
            var text = base64.Replace('-', '+').Replace('_', '/');
            // Pads to a multiple of four. A length of 10 gets (4 - 2) % 4 = 2 '=' characters, and
            // a length of 8 gets none.
            text = text.PadRight(text.Length + (4 - text.Length % 4) % 4, '=');
            return Encoding.UTF8.GetString(Convert.FromBase64String(text));
        }
    }
}
