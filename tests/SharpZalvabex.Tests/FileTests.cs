/*
 * Checks FSEx resource-file compression. Repetitive data is stored in zlib form and inflates back
 * to the same bytes. Data that would not shrink is copied through unchanged. A missing file reads
 * as an empty array rather than failing.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using SharpZalvabexIO;
using Xunit;

namespace SharpZalvabex.Tests
{
    public class FileTests
    {
        [Fact]
        public void FileWrittenCompressedReadsBackTheSameBytes()
        {
            // Two hundred repeats of an 18-character phrase make 3600 bytes, which are expected to
            // shrink below a tenth, 360 bytes.
            byte[] data = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("zalvabex resource ", 200)));
            string path = Path.GetTempFileName();
            using (var w = new BinaryWriter(File.Create(path)))
                Assert.True(FSEx.compress(w, new MemoryStream(data)));
            Assert.True(FSEx.existsResourceFile(path));
            byte[] stored = FSEx.readResourceFileAllBytes(path);
            File.Delete(path);
            Assert.True(stored.Length < data.Length / 10);
            // zlib format: a 2-byte header, then the deflate data.
            var back = new MemoryStream();
            // DeflateStream reads raw deflate data, so the stream starts after the two header
            // bytes.
            using (var z = new DeflateStream(new MemoryStream(stored, 2, stored.Length - 2), CompressionMode.Decompress))
                z.CopyTo(back);
            Assert.Equal(data, back.ToArray());
        }

        [Fact]
        public void DataThatDoesNotShrinkIsWrittenRawAndAMissingFileReadsEmpty()
        {
            byte[] data = new byte[64];
            // A fixed seed makes the 64 random bytes repeatable; such data does not shrink, so the
            // output must equal the input byte for byte.
            new Random(1).NextBytes(data);
            var output = new MemoryStream();
            Assert.True(FSEx.compress(new BinaryWriter(output), new MemoryStream(data)));
            Assert.Equal(data, output.ToArray());

            string missing = Path.Combine(Path.GetTempPath(), "no-such-resource.bin");
            Assert.False(FSEx.existsResourceFile(missing));
            Assert.Empty(FSEx.readResourceFileAllBytes(missing));
        }
    }
}
