/*
 * Checks small helpers in Common.Utils: the deflate round trip in Compressor, hex ids and
 * separator insertion in IdGenerator, and the recursive folder size and file count in Diagnostics.
 * The folder test builds a three-level tree in a fresh temp folder, measures it, deletes it, and
 * then measures the missing path.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using Common.Utils;
using Xunit;

namespace ClubGGConverter.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void CompressedDataComesBackWhole()
        {
            byte[] data = Encoding.UTF8.GetBytes("hand history hand history hand history");
            // Repeated text gives the compressor something to shrink, so the output differs from
            // the input.
            byte[] compressed = Compressor.CompressData(data);

            Assert.NotEqual(data, compressed);
            Assert.Equal(data, Compressor.DecompressData(compressed));
        }

        [Fact]
        public void DataThatIsNotRawDeflateThrows()
        {
            MemoryStream gzip = new MemoryStream();
            using (GZipStream stream = new GZipStream(gzip, CompressionLevel.Optimal))
            {
                stream.Write(new byte[] { 1, 2, 3 }, 0, 3);
            }
            // GZip output starts with a header that raw deflate cannot read, and the test expects
            // InvalidDataException.
            Assert.ThrowsAny<InvalidDataException>(() => Compressor.DecompressData(gzip.ToArray()));
        }

        [Theory]
        [InlineData(false, "0123456789abcdef")]
        [InlineData(true, "0123456789ABCDEF")]
        public void HexStringHasTwoCharactersPerByteInTheAskedCase(bool isUpper, string alphabet)
        {
            string id = IdGenerator.GenerateHexString(16, isUpper);

            // 16 bytes give 32 characters, two per byte.
            Assert.Equal(32, id.Length);
            Assert.All(id, c => Assert.Contains(c, alphabet));
        }

        [Fact]
        public void SeparatorsGoAtPositionsOfTheOriginalString()
        {
            // Positions count in the original string: inserting at 2 and 4 in "abcdef" gives
            // "ab-cd-ef", not a result shifted by the first separator.
            Assert.Equal("ab-cd-ef", IdGenerator.InsertSeparators("abcdef", new[] { 2, 4 }, "-"));
        }

        [Fact]
        public void FolderSizeAndCountIncludeEveryDepth()
        {
            string root = Path.Combine(Path.GetTempPath(), "diag-" + Guid.NewGuid().ToString("N"));
            try
            {
                Directory.CreateDirectory(Path.Combine(root, "a", "b"));
                File.WriteAllText(Path.Combine(root, "top.txt"), "12345");
                File.WriteAllText(Path.Combine(root, "a", "mid.txt"), "123");
                File.WriteAllText(Path.Combine(root, "a", "b", "deep.txt"), "12");

                // The ASCII text is one byte per character, so 5 + 3 + 2 gives 10 bytes across
                // three files at three depths.
                Assert.Equal(10, Diagnostics.GetDirSize(root));
                Assert.Equal(3, Diagnostics.GetFileCount(root));
            }
            finally
            {
                Directory.Delete(root, true);
            }
            // A folder that no longer exists measures 0 in both size and file count rather than
            // throwing.
            Assert.Equal(0, Diagnostics.GetDirSize(root));
            Assert.Equal(0, Diagnostics.GetFileCount(root));
        }
    }
}
