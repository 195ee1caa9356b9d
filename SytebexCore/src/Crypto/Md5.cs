using System;
using System.Security.Cryptography;
using System.Text;

namespace Sytebex.Core.Crypto
{
    public static class Md5
    {
        /// <summary>
        /// MD5 of the UTF-8 text as 32 lower-case hex digits.
        /// </summary>
        public static string CreateMd5(string input)
        {
            return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        }
    }
}
