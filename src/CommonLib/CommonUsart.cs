/*
 * Keeps two byte ring buffers of 1024 bytes each, one for transmit and one for receive, and moves
 * bytes in and out of them one at a time. Each FIFOT has its own write_index, read_index and
 * count. Writers add at write_index and readers take from read_index, both wrapping with modulo
 * FIFO_SIZE, while count alone decides full and empty. A write that finds the buffer full drops
 * the rest of its input, and a read stops when count reaches zero. In this program the serial
 * receive handler fills the receive side and the packet parser drains it one byte per call.
 */
using System.IO.Ports;

namespace CommonLib
{
    public class FIFOT
    {
        /// <summary>
        /// Capacity of each ring. Indices run 0 to 1023 and wrap, so after slot 1023 the next byte
        /// goes to slot 0.
        /// </summary>
        public const int FIFO_SIZE = 1024;
        public byte[] buffer = new byte[FIFO_SIZE];
        public int write_index;
        public int read_index;
        /// <summary>
        /// Number of bytes stored: empty at 0 and full at FIFO_SIZE, since write_index equals
        /// read_index in both cases.
        /// </summary>
        public int count;

    }

    public class FiFoChannelT
    {
        public FIFOT transmit = new FIFOT();
        public FIFOT receive = new FIFOT();
    }

    public class FIFO
    {
        private FiFoChannelT FiFoChannel = new FiFoChannelT();
        /* Fifo清零 */
        public void FiFoReset()
        {
            // Zeroing the indices and counts empties both rings without clearing the bytes; old
            // data just becomes unreachable.
            FiFoChannel.transmit.write_index = 0;
            FiFoChannel.transmit.read_index = 0;
            FiFoChannel.transmit.count = 0;
            FiFoChannel.receive.write_index = 0;
            FiFoChannel.receive.read_index = 0;
            FiFoChannel.receive.count = 0;
        }

        /*
         * Fifo接收到发送
         */
        /* 发送队列，写入数据，队列满时丢弃剩余数据 */
        public void FiFoWriteTx(byte[] dat, int cnt)
        {
            int index = 0;
            int i = 0;
            // Stops at the first byte that does not fit and keeps the ones already stored: with
            // count 1020 and cnt 10, four bytes go in and six are dropped.
            while (cnt != 0)
            {
                index = FiFoChannel.transmit.count;
                if (index < FIFOT.FIFO_SIZE) //FIFO is not full
                {
                    FiFoChannel.transmit.count++;
                    index = FiFoChannel.transmit.write_index;
                    FiFoChannel.transmit.buffer[index] = dat[i];
                    FiFoChannel.transmit.write_index = (index + 1) % FIFOT.FIFO_SIZE;
                }
                else
                {
                    return;
                }
                i++;
                cnt--;
            }
        }


        /* 发送队列，读数据，返回值为读出数据的个数 */
        public int FiFoReadTx(byte[] dat)
        {
            int index = 0;
            int size = 0;
            // Drains at most FIFO_SIZE bytes, so dat needs room for the current count, up to 1024.
            // size is both the next slot in dat and the returned byte count.
            for (size = 0; size < FIFOT.FIFO_SIZE; size++)
            {
                index = FiFoChannel.transmit.count;
                if (index != 0)
                {
                    FiFoChannel.transmit.count--;
                    index = FiFoChannel.transmit.read_index;
                    dat[size] = FiFoChannel.transmit.buffer[index];
                    FiFoChannel.transmit.read_index = (index + 1) % FIFOT.FIFO_SIZE;
                }
                else
                {
                    break;
                }
            }
            return size;
        }
        /* 发送队列，获取数据长度 */
        public int FiFoGetTxCount()
        {
            return FiFoChannel.transmit.count;
        }

        /*
         * Fifo发送到接收
         */
        /* 接收队列，写入数据 */
        public void FiFoWriteRx(byte[] dat, int cnt)
        {
            int index = 0;
            int i = 0;
            while (cnt != 0)
            {
                index = FiFoChannel.receive.count;
                if (index < FIFOT.FIFO_SIZE) //FIFO is not full
                {
                    FiFoChannel.receive.count++;
                    index = FiFoChannel.receive.write_index;
                    FiFoChannel.receive.buffer[index] = dat[i];
                    FiFoChannel.receive.write_index = (index + 1) % FIFOT.FIFO_SIZE;
                }
                else
                {
                    return;
                }
                i++;
                cnt--;
            }
        }


        /* 接收队列，读数据，返回值为读出数据的个数 */
        public int FiFoReadRx(byte[] dat)
        {
            int index = 0;
            int size = 0;
            for (size = 0; size < FIFOT.FIFO_SIZE; size++)
            {
                index = FiFoChannel.receive.count;
                if (index != 0)
                {
                    FiFoChannel.receive.count--;
                    index = FiFoChannel.receive.read_index;
                    dat[size] = FiFoChannel.receive.buffer[index];
                    FiFoChannel.receive.read_index = (index + 1) % FIFOT.FIFO_SIZE;
                }
                else
                {
                    break;
                }
            }
            return size;
        }
        /* 接收队列，读取num个数据，返回值为读出数据的个数 */
        public int FiFoReadRxBytes(byte[] dat, int num)
        {
            int index = 0;
            int size = 0;
            // Stops after num bytes or when the ring empties, whichever comes first; asking for 1
            // byte from an empty ring returns 0.
            for (size = 0; (size < FIFOT.FIFO_SIZE) && (num != 0); size++)
            {
                index = FiFoChannel.receive.count;
                if (index != 0)
                {
                    FiFoChannel.receive.count--;
                    index = FiFoChannel.receive.read_index;
                    dat[size] = FiFoChannel.receive.buffer[index];
                    FiFoChannel.receive.read_index = (index + 1) % FIFOT.FIFO_SIZE;
                }
                else
                {
                    break;
                }
                num--;
            }
            return size;
        }
        /* 接收队列，获取数据长度 */
        public int FiFoGetRxCount()
        {
            return FiFoChannel.receive.count;
        }
    }

}
