/*
 * Encodes a string as UTF-8 and gzips it at the fastest compression level, returning the
 * compressed bytes.
 */
namespace Amazon.CalmeNix.Metrics.Internal
{
    using System.IO;
    using System.IO.Compression;
    using System.Text;

    internal static class GzipHelper
    {
        internal static byte[] Compress(string input)
        {
            var bytes = Encoding.UTF8.GetBytes(input);
            using var output = new MemoryStream();
            // The gzip stream is disposed before ToArray so its footer is written into the buffer.
            using (var gzip = new GZipStream(output, CompressionLevel.Fastest))
                gzip.Write(bytes, 0, bytes.Length);
            return output.ToArray();
        }
    }
}
