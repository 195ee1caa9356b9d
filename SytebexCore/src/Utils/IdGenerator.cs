using System;

namespace Sytebex.Core.Utils
{
    public static class IdGenerator
    {
        /// <summary>
        /// A new random id, 32 lower-case hex digits.
        /// </summary>
        public static string GenerateId()
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}
