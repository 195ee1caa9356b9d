using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Sytebex.Core.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Reads Unix epoch milliseconds, e.g. "1500000000000"; null for text that is not a number.
        /// </summary>
        public static DateTime? ToDateTimeUtcFromUnixMs(this string unixMs)
        {
            long millis;
            if (!long.TryParse(unixMs, NumberStyles.Integer, CultureInfo.InvariantCulture, out millis))
            {
                return null;
            }
            return DateTime.UnixEpoch.AddMilliseconds(millis);
        }

        /// <summary>
        /// The same text always gives the same Guid, so it can name a file for it.
        /// </summary>
        public static Guid ToGuid(this string value)
        {
            return new Guid(MD5.HashData(Encoding.UTF8.GetBytes(value)));
        }

        /// <summary>
        /// Cuts the text to at most maxLength characters.
        /// </summary>
        public static string Truncate(this string value, int maxLength)
        {
            if (value == null || value.Length <= maxLength)
            {
                return value;
            }
            return value.Substring(0, maxLength);
        }
    }
}
