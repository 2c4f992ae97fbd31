/*
 * Checks InflateHelper's decoder against data compressed by the framework's DeflateStream. The
 * data must come back byte for byte, whether through CopyStream or through repeated small Read
 * calls on an Inflater. A malformed stored block must raise InvalidOperationException.
 */
extern alias EVNETRA;

using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Xunit;
using InflateHelper = EVNETRA::InflateHelper;

namespace Tests.EVNETRA
{
    public class InflaterTests
    {
        private static byte[] Deflate(byte[] data)
        {
            var output = new MemoryStream();
            // The DeflateStream is disposed before ToArray is called, because disposing writes its
            // final block; reading output inside the using block would give a truncated stream.
            using (var deflate = new DeflateStream(output, CompressionMode.Compress))
            {
                deflate.Write(data, 0, data.Length);
            }
            return output.ToArray();
        }

        private static byte[] Inflate(byte[] data)
        {
            var output = new MemoryStream();
            InflateHelper.CopyStream(new MemoryStream(data), output);
            return output.ToArray();
        }

        // Text gives dynamic-code blocks, random bytes stored blocks, a short text a fixed-code block.
        [Theory]
        [InlineData(20000, false)]
        [InlineData(20000, true)]
        [InlineData(12, false)]
        public void DecodesDeflateStreamOutput(int count, bool random)
        {
            // A fixed seed of 7 makes the input identical on every run.
            var generator = new Random(7);
            var data = new byte[count];
            generator.NextBytes(data);
            if (!random)
            {
                // Each byte becomes either a repeated phrase or one letter, giving repetitive text
                // that compresses with back-references.
                data = Encoding.UTF8.GetBytes(string.Concat(data.Select(b => b % 3 == 0 ? "farm application " : ((char)('a' + b % 26)).ToString())));
            }

            // Compressed by the framework, then decoded by InflateHelper; the result must match
            // the input exactly.
            Assert.Equal(data, Inflate(Deflate(data)));
        }

        [Fact]
        public void SmallReadsResumeMatches()
        {
            byte[] data = Encoding.ASCII.GetBytes(new string('x', 5000) + "abcabcabcabc");
            var inflater = new InflateHelper.Inflater(new MemoryStream(Deflate(data)));
            var output = new MemoryStream();
            // A 7-byte buffer makes reads stop in the middle of copies from the long x run and the
            // repeated abc, so the Inflater must carry an unfinished match over to the next Read.
            var buffer = new byte[7];
            int read;
            while ((read = inflater.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, read);
            }

            Assert.Equal(data, output.ToArray());
        }

        [Fact]
        public void RejectsStoredBlockWhoseLengthsDisagree()
        {
            // Final stored block, LEN=3, NLEN=0 (should be 0xFFFC), then "xyz".
            byte[] data = { 0x01, 0x03, 0x00, 0x00, 0x00, (byte)'x', (byte)'y', (byte)'z' };

            // Decoding must throw rather than emit the three bytes.
            Assert.Throws<InvalidOperationException>(() => Inflate(data));
        }
    }
}
