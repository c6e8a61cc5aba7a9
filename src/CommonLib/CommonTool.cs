using System;

namespace CommonLib
{
    /// <summary>
    /// One fixed 128-byte firmware chunk. Bytes not copied in stay zero.
    /// </summary>
    class BytPkt128T
    {
        public byte[] split_pkt = new byte[128];
    }

    class Memory
    {
        public static void ByteCpy(byte[] src, int src_offset, byte[] dst, int dst_offset, int num)
        {
            int i = 0;
            for (i = 0; i < num; i++)
            {
                dst[i + dst_offset] = src[i + src_offset];
            }
        }

        /// <summary>
        /// Splits src into 128-byte chunks and returns how many it stored. It returns 0 when num is
        /// under 128. The last chunk takes the 1 to 128 bytes that remain, and zeros after them.
        /// </summary>
        public static int ByteSplit_128(byte[] src, int num, BytPkt128T[] dst)
        {
            int dst_idx = 0;
            int src_idx = 0;
            BytPkt128T pkt;
            if(num < 128)
            {
                return dst_idx;
            }

            for(src_idx = 0; src_idx < num - 128; src_idx += 128)
            {
                pkt = new BytPkt128T();
                ByteCpy(src, src_idx, pkt.split_pkt, 0, 128);
                dst[dst_idx++] = pkt;
            }
            // For num 300 the loop stores chunks at 0 and 128, and this last chunk the 44 bytes
            // from 256, so the count is 3.
            pkt = new BytPkt128T();
            ByteCpy(src, src_idx, pkt.split_pkt, 0, num - src_idx);
            dst[dst_idx++] = pkt;

            return dst_idx;
        }
    }

    class Check
    {
        /// <summary>
        /// XOR of length bytes starting at stx_idx. The first byte is read unconditionally, so
        /// length must be at least 1.
        /// </summary>
        public static byte XorCheckSum(byte[] input, int stx_idx, int length)
        {
            byte result = input[stx_idx];
            for (int i = stx_idx + 1; i < length + stx_idx; i++)
            {
                result ^= input[i];
            }
            return result;
        }
    }

    class TypeCvt
    {
        /// <summary>
        /// Little-endian: buffer[offset] is the lowest byte.
        /// </summary>
        public static uint BytToUnInt32(byte[] buffer, byte offset)
        {
            uint result;
            result = buffer[offset];
            result += ((uint)(buffer[offset + 1]) << 8);
            result += ((uint)(buffer[offset + 2]) << 16);
            result += ((uint)(buffer[offset + 3]) << 24);
            return result;
        }
        public static void UnInt32ToByt(uint val, byte[] buffer, byte offset)
        {
            buffer[offset] = (byte)(val);
            buffer[offset + 1] = (byte)(val >> 8);
            buffer[offset + 2] = (byte)(val >> 16);
            buffer[offset + 3] = (byte)(val >> 24);
        }
        public static ushort BytToUnShort16(byte[] buffer, byte offset)
        {
            ushort result;
            result = buffer[offset];
            result += (ushort)(buffer[offset + 1] << 8);
            return result;
        }
        public static void UnShort16ToByt(ushort val, byte[] buffer, byte offset)
        {
            buffer[offset] = (byte)(val);
            buffer[offset + 1] = (byte)(val >> 8);
        }
    }

    class OverTimeT
    {
        private long LastTicks;
        private long ElapsedTicks;
        private readonly int TimeoutInterval = 1000;

        /// <summary>
        /// overtime is in milliseconds. Timing starts here, and the object has no restart, so a new
        /// wait needs a new instance.
        /// </summary>
        public OverTimeT(int overtime)
        {
            TimeoutInterval = overtime;
            LastTicks = DateTime.Now.Ticks;
        }
        public bool IsTimeout()
        {
            // This uses wall-clock DateTime.Now, so a change to the system clock shifts the
            // result.
            ElapsedTicks = DateTime.Now.Ticks - LastTicks;
            TimeSpan span = new TimeSpan(ElapsedTicks);
            double result = span.TotalMilliseconds;
            if (result > TimeoutInterval)
                return true;
            return false;
        }
    }
}
