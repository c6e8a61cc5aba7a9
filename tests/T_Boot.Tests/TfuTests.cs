/*
 * Checks TfuT on temporary files: reading the info text stored XOR-ed at offset 1024, and loading
 * a whole file into a caller's buffer.
 */
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace T_Boot.Tests
{
    public class TfuTests
    {
        [Fact]
        public void GetFmInfo_DecodesTheInfoTextAtOffset1024()
        {
            string path = Path.GetTempFileName();
            byte[] file = new byte[2048];
            byte[] info = Encoding.ASCII.GetBytes("FW 1.2.3 test board");
            for (int i = 0; i < 256; i++)
            {
                // Bytes 1024 to 1279 hold the text followed by zeros, each byte XOR-ed with 0x32,
                // the form GetFmInfo reverses.
                file[1024 + i] = (byte)((i < info.Length ? info[i] : 0) ^ 0x32);
            }
            File.WriteAllBytes(path, file);

            // The zero padding decodes back to '\0', so only the start of the string is compared.
            Assert.StartsWith("FW 1.2.3 test board\0", new TfuT().GetFmInfo(path));
            File.Delete(path);
        }

        [Fact]
        public void GetFmEncode_GivesTheFileOrZeroWhenTheBufferIsTooSmall()
        {
            string path = Path.GetTempFileName();
            byte[] file = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(path, file);
            byte[] data = new byte[512];

            Assert.Equal(300, new TfuT().GetFmEncode(path, data));
            Assert.Equal(file, data.Take(300));
            // The 300-byte file does not fit in 299 bytes, so the call returns 0 instead of a
            // partial count.
            Assert.Equal(0, new TfuT().GetFmEncode(path, new byte[299]));
            File.Delete(path);
        }
    }
}
