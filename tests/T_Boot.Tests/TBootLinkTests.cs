/*
 * Tests the packet decoder by writing raw bytes straight into the link's receive FIFO, with no
 * port open. They cover a good frame, a bad checksum, a frame split across two calls, more frames
 * than the output array holds, and the getters on a packet of another id.
 */
using System.Linq;
using T_Boot.source_code.TBoot_Manager;
using Xunit;

namespace T_Boot.Tests
{
    public class TBootLinkTests
    {
        /// <summary>
        /// The last byte is the XOR of the five before it: 0xAA ^ 0x02 ^ 0x00 ^ 0x64 ^ 0x00 = 0xCC.
        /// </summary>
        private static readonly byte[] Heartbeat = { 0xAA, 0x02, 0x00, 0x64, 0x00, 0xCC };
        private readonly TBootLink link = new TBootLink();
        /// <summary>
        /// With only four slots, TBootGetPkg returns at most four packets per call.
        /// </summary>
        private readonly TBootRxPkgT[] pkgs = new TBootRxPkgT[4];

        private int Feed(params byte[] bytes)
        {
            link.Usart.FiFo.FiFoWriteRx(bytes, bytes.Length);
            return link.TBootGetPkg(pkgs);
        }

        [Fact]
        public void ValidFrame_ComesBackWithIdAndPayload()
        {
            Assert.Equal(1, Feed(Heartbeat));
            Assert.Equal(TBootIDT.TBOOT_ID_HEARTBEAT, pkgs[0].pkg_id);
            Assert.Equal(2, pkgs[0].dat_len);
            Assert.Equal(new byte[] { 0x64, 0x00 }, new[] { pkgs[0].payload[0], pkgs[0].payload[1] });
        }

        [Fact]
        public void FrameWithWrongChecksum_IsDroppedAndTheNextOneDecodes()
        {
            // The checksum 0xCD does not match 0xCC, so no packet comes back, and the good frame
            // that follows still decodes.
            Assert.Equal(0, Feed(0xAA, 0x02, 0x00, 0x64, 0x00, 0xCD));
            Assert.Equal(1, Feed(Heartbeat));
        }

        [Fact]
        public void FrameSplitOverTwoCalls_IsPutTogether()
        {
            // An incomplete frame yields nothing and stays buffered until the rest arrives.
            Assert.Equal(0, Feed(0xAA, 0x02, 0x00));
            Assert.Equal(1, Feed(0x64, 0x00, 0xCC));
            Assert.Equal(0x64, pkgs[0].payload[0]);
        }

        [Fact]
        public void FramesBeyondAFullArray_ComeInTheNextCall()
        {
            byte[] five = Enumerable.Repeat(Heartbeat, 5).SelectMany(frame => frame).ToArray();
            // Five frames arrive but only four fit; the fifth stays in the FIFO and comes out on a
            // call that feeds no new bytes.
            Assert.Equal(4, Feed(five));
            Assert.Equal(1, Feed());
        }

        [Fact]
        public void Getters_GiveMinusOneForAPacketOfAnotherId()
        {
            Feed(Heartbeat);
            Assert.Equal(-1, link.TBootGetFmRequest(pkgs[0]));
            Assert.Equal(-1, link.TBootGetFmWriteStx(pkgs[0]));
            Assert.Equal(-1, link.TBootGetFmWrite(pkgs[0], new byte[128]));
        }
    }
}
