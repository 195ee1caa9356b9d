using System;

namespace Sytebex.Core.Utils
{
    public static class DelegateHelper
    {
        /// <summary>
        /// A callback can be invoked when it is set; null is not valid.
        /// </summary>
        public static bool IsValidCallback(this Delegate callback)
        {
            return callback != null;
        }
    }
}
