/*
 * Unit tests for the shared helpers: the receive FIFO's wrap-around and overflow, the XOR checksum
 * over a slice, the little-endian integer conversions, and the splitting of a buffer into
 * zero-padded 128-byte chunks.
 */
using System.Linq;
using CommonLib;
using Xunit;

namespace T_Boot.Tests
{
    public class CommonLibTests
    {
        [Fact]
        public void Fifo_WrapsAroundAndDropsBytesOnceFull()
        {
            FIFO fifo = new FIFO();
            byte[] buf = new byte[FIFOT.FIFO_SIZE];
            // Writing and draining 1000 bytes moves both FIFO positions 1000 bytes in, so the
            // later writes start well inside the buffer.
            fifo.FiFoWriteRx(new byte[1000], 1000);
            Assert.Equal(1000, fifo.FiFoReadRx(buf));

            byte[] data = Enumerable.Range(0, 100).Select(i => (byte)i).ToArray();
            fifo.FiFoWriteRx(data, 100);
            Assert.Equal(100, fifo.FiFoReadRxBytes(buf, 100));
            Assert.Equal(data, buf.Take(100));

            // FIFO_SIZE + 10 bytes are written; the count stays at FIFO_SIZE and the first
            // FIFO_SIZE bytes come back, so the 10 bytes past capacity are the ones lost.
            byte[] big = Enumerable.Range(0, FIFOT.FIFO_SIZE + 10).Select(i => (byte)(i % 251)).ToArray();
            fifo.FiFoWriteRx(big, big.Length);
            Assert.Equal(FIFOT.FIFO_SIZE, fifo.FiFoGetRxCount());
            Assert.Equal(FIFOT.FIFO_SIZE, fifo.FiFoReadRx(buf));
            Assert.Equal(big.Take(FIFOT.FIFO_SIZE), buf);
        }

        [Fact]
        public void XorCheckSum_XorsLengthBytesFromTheStart()
        {
            // 0xAA ^ 0x02 ^ 0x00 ^ 0x64 ^ 0x00 = 0xCC.
            Assert.Equal(0xCC, Check.XorCheckSum(new byte[] { 0xAA, 0x02, 0x00, 0x64, 0x00 }, 0, 5));
            // From offset 1 with length 2 only 0x0F ^ 0xF0 = 0xFF counts; 0x11 and 0x22 are left
            // out.
            Assert.Equal(0xFF, Check.XorCheckSum(new byte[] { 0x11, 0x0F, 0xF0, 0x22 }, 1, 2));
        }

        [Fact]
        public void TypeCvt_IsLittleEndian()
        {
            byte[] buf = new byte[6];
            // Offset 1 gets the lowest byte 0x78, and bytes 0 and 5 stay untouched.
            TypeCvt.UnInt32ToByt(0x12345678, buf, 1);
            Assert.Equal(new byte[] { 0, 0x78, 0x56, 0x34, 0x12, 0 }, buf);
            Assert.Equal(0x12345678u, TypeCvt.BytToUnInt32(buf, 1));

            TypeCvt.UnShort16ToByt(0xBEEF, buf, 4);
            Assert.Equal(new byte[] { 0xEF, 0xBE }, buf.Skip(4));
            Assert.Equal(0xBEEF, TypeCvt.BytToUnShort16(buf, 4));
        }

        [Fact]
        public void ByteSplit_128_CopiesChunksAndZeroFillsTheTail()
        {
            // Every value is from 1 to 251 and never 0, so any zero in a chunk must come from the
            // fill.
            byte[] src = Enumerable.Range(0, 512).Select(i => (byte)(i % 251 + 1)).ToArray();
            BytPkt128T[] dst = new BytPkt128T[8];

            // 300 bytes give 3 chunks, and the third holds the last 44 bytes (300 - 256) followed
            // by 84 zeros.
            Assert.Equal(3, Memory.ByteSplit_128(src, 300, dst));
            Assert.Equal(src.Take(128), dst[0].split_pkt);
            Assert.Equal(src.Skip(256).Take(44).Concat(new byte[84]), dst[2].split_pkt);
            Assert.Equal(2, Memory.ByteSplit_128(src, 256, dst));
            Assert.Equal(src.Skip(128).Take(128), dst[1].split_pkt);
            // Fewer than 128 bytes give 0 chunks, although 300 bytes give 3.
            Assert.Equal(0, Memory.ByteSplit_128(src, 127, dst));
        }
    }
}
