/*
 * Compresses and decompresses byte arrays with raw Deflate, with no gzip or zlib header, so the
 * two methods are meant to be used as a pair. Decompressing data from another source works only if
 * it is raw Deflate too.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace Common.Utils
{
    public class Compressor
    {
        public static byte[] CompressData(byte[] data)
        {
            byte[] result = null;
            using (MemoryStream output = new MemoryStream())
            {
                // The DeflateStream must be disposed before ToArray, because disposing it writes
                // the final compressed block; reading the buffer inside this block would give
                // truncated data.
                using (DeflateStream cs = new DeflateStream(output, CompressionLevel.Optimal))
                {
                    cs.Write(data, 0, data.Length);
                    cs.Flush();
                }
                result = output.ToArray();
            }
            return result;
        }

        public static byte[] DecompressData(byte[] data)
        {
            byte[] result = null;
            using (MemoryStream output = new MemoryStream())
            {
                // Decompresses the whole input into memory; invalid Deflate data makes the copy
                // throw.
                using (DeflateStream cs = new DeflateStream(new MemoryStream(data), CompressionMode.Decompress))
                {
                    cs.CopyTo(output);
                    cs.Flush();
                }
                result = output.ToArray();
            }
            return result;
        }
    }
}
