using System;
using System.Globalization;

namespace Sytebex.Core.Extensions
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Unix epoch milliseconds of a UTC time, as text.
        /// </summary>
        public static string ToMillisSince1970(this DateTime utcTime)
        {
            return ((long)(utcTime - DateTime.UnixEpoch).TotalMilliseconds).ToString(CultureInfo.InvariantCulture);
        }
    }
}
