using System;

namespace Reliable.CrossCuttingUtilities.Extensions
{
    public static class StringExtensions
    {
        public static int UTF8ByteCount(this string text)
        {
            throw new NotImplementedException();
        }

        public static string UTF8LimitLength(this string text, int maxBytes)
        {
            throw new NotImplementedException();
        }
    }
}
