/*
 * Converts text to and from gzip-compressed UTF-8 bytes, and checks whether a byte array looks
 * gzipped before anyone tries to decompress it.
 */
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Sytebex.source.Core.Zip
{
    public static class ZipUtil
    {
        public static byte[] GzipCompress(string text)
        {
            using (var output = new MemoryStream())
            {
                using (var gzip = new GZipStream(output, CompressionMode.Compress))
                {
                    var bytes = Encoding.UTF8.GetBytes(text);
                    gzip.Write(bytes, 0, bytes.Length);
                }
                // The gzip stream is disposed first, which writes its final block and trailer.
                // Reading output inside the inner using block would return a truncated stream.
                // MemoryStream.ToArray still works after the gzip stream has closed it.
                return output.ToArray();
            }
        }

        public static string GzipDecompress(byte[] gzipped)
        {
            using (var gzip = new GZipStream(new MemoryStream(gzipped), CompressionMode.Decompress))
            using (var reader = new StreamReader(gzip, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// True when the bytes start with the gzip magic number 1f 8b.
        /// </summary>
        public static bool SeemsToBeGzipContent(byte[] bytes)
        {
            return bytes != null && bytes.Length >= 2 && bytes[0] == 0x1f && bytes[1] == 0x8b;
        }
    }
}
