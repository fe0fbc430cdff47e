// Stand-in for the maker's Reliable.CrossCuttingUtilities string extensions.
using System.Text;

namespace Reliable.CrossCuttingUtilities.Extensions
{
    public static class StringExtensions
    {
        public static int UTF8ByteCount(this string text)
        {
            return Encoding.UTF8.GetByteCount(text);
        }

        /// <summary>Cuts the text to the characters that fit in <paramref name="maxBytes"/> bytes of UTF-8.</summary>
        public static string UTF8LimitLength(this string text, int maxBytes)
        {
            while (Encoding.UTF8.GetByteCount(text) > maxBytes)
            {
                text = text.Substring(0, text.Length - 1);
            }
            return text;
        }
    }
}
