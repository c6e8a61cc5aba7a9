/*
 * Frames and parses the boot protocol over a serial port. A frame is the start byte 0xAA, a
 * payload length, a packet id, the payload, and an XOR of every byte before it. TBootEncPkg builds
 * and sends one frame from a TBootTxPkgT, and the Tx helpers fill the id and payload for each
 * message. TBootGetPkg pulls received bytes from the FIFO one at a time into RxBuf and hands each
 * complete frame to TBootDecPkg. It keeps ParseCnt and PayloadLen between calls, so a frame split
 * across reads is resumed. The Get helpers then read fields from a decoded packet by its id.
 */
using System;

namespace T_Boot.source_code.TBoot_Manager
{
    class TBootLink
    {
        private const byte TBOOT_STX = 0xAA;            //stx
        private const byte T_BOOT_HEADER_SIZE = 0x3;    //包头大小
        private const byte T_BOOT_END_SIZE = 0x1;     //包尾大小

       
        private const byte TBOOT_STX_OFFSET = 0;        //起始字节偏移地址
        private const byte TBOOT_PLD_LEN_OFFSET = 1;        //数据长度偏移地址
        private const byte TBOOT_PKG_ID_OFFSET = 2;     //标识符偏移地址
        
        /// <summary>
        /// 204 bytes: the longest frame, with 3 header bytes, up to 200 payload bytes and 1
        /// checksum byte.
        /// </summary>
        private const byte T_BOOT_BYTE_BUFFER_SIZE = TBootConfigT.T_BOOT_MAX_PAYLOAD_SIZE + T_BOOT_HEADER_SIZE + T_BOOT_END_SIZE;
        public Uart Usart = new Uart();

        /***********************协议解析相关 变量声明***********************/
        private byte[] RxBuf = new byte[T_BOOT_BYTE_BUFFER_SIZE];        //串口数据接收缓存
        /// <summary>
        /// Bytes of the current frame stored so far; 0 means the parser is still looking for a
        /// start byte.
        /// </summary>
        private byte ParseCnt = 0;          //串口数据接收计数器
        /// <summary>
        /// Declared payload length of the current frame, taken from the byte stored at index 1.
        /// </summary>
        private byte PayloadLen = 0;        //payload 数据长度
        /***********************协议解析相关 变量声明***********************/

        public void TBootInit()
        {
            // Resets both rings of the Uart FIFO, dropping any received bytes that were not parsed
            // yet.
            Usart.FiFo.FiFoReset();
        }

        private void TBootEncPkg(TBootTxPkgT pkg)
        {
            byte[] buff = new byte[T_BOOT_BYTE_BUFFER_SIZE];
            buff[TBOOT_STX_OFFSET] = TBOOT_STX;
            buff[TBOOT_PLD_LEN_OFFSET] = pkg.dat_len;
            buff[TBOOT_PKG_ID_OFFSET] = pkg.pkg_id;
            CommonLib.Memory.ByteCpy(pkg.payload, 0, buff, T_BOOT_HEADER_SIZE, pkg.dat_len);
            // The checksum covers the header and the payload. For a heartbeat with version 100 the
            // frame is AA 02 00 64 00 and the checksum is 0xCC, so 6 bytes are written.
            buff[T_BOOT_HEADER_SIZE + pkg.dat_len] = CommonLib.Check.XorCheckSum(buff, 0, T_BOOT_HEADER_SIZE + pkg.dat_len);
            Usart.UartWriteTx(buff, T_BOOT_HEADER_SIZE + pkg.dat_len + 1);
        }
        private bool TBootDecPkg(byte[] src, byte len, TBootRxPkgT pkg)
        {

            // len includes the checksum byte. The checks run in order: length, checksum, then
            // declared length. A failure can leave pkg unfilled or only partly filled.
            if(len > T_BOOT_BYTE_BUFFER_SIZE)
            {
                return false;
            }
            if (src[len - 1] != CommonLib.Check.XorCheckSum(src, 0, len - 1))
            {
                return false;
            }
            pkg.dat_len = src[TBOOT_PLD_LEN_OFFSET];
            pkg.pkg_id = src[TBOOT_PKG_ID_OFFSET];

            // A frame whose length field disagrees with the bytes received is rejected even if its
            // checksum matches.
            if(pkg.dat_len != len - T_BOOT_HEADER_SIZE - T_BOOT_END_SIZE)
            {
                return false;
            }
            CommonLib.Memory.ByteCpy(src, T_BOOT_HEADER_SIZE, pkg.payload, 0, pkg.dat_len);
            
            return true;
        }


        /***********************协议解析***********************/
        public int TBootGetPkg(TBootRxPkgT[] pkg)
        {
            int cnt = 0;
            byte[] temp = new byte[1];
            while (true)
            {
                // A fresh object on each pass keeps packets already placed in pkg from being
                // overwritten by the next frame.
                TBootRxPkgT rx_pkg = new TBootRxPkgT();
                // Bytes before a start byte are read and discarded. The loop ends when the FIFO is
                // empty or pkg is full, leaving the rest for the next call.
                if (Usart.FiFo.FiFoGetRxCount() == 0)        //无串口指令，退出
                {
                    break ;
                }
                else if(Usart.FiFo.FiFoReadRxBytes(temp, 1) != 1)   //已经全部读出，退出
                {
                    break;
                }
                else if((ParseCnt == 0) && (temp[0] != TBOOT_STX))   //没找到包头，继续等待
                {

                }
                else
                {
                    // Index 1 of a frame is its payload length. It is read before the byte is
                    // stored, while ParseCnt still points at it.
                    if(ParseCnt == 1)         //写入数据长度
                    {
                        PayloadLen = temp[0];
                    }

                    if (ParseCnt < T_BOOT_BYTE_BUFFER_SIZE)            //Buffer填充
                    {
                        RxBuf[ParseCnt++] = temp[0];
                    }
                    else
                    {
                        // A frame that would pass 204 bytes, as with a declared length over 200,
                        // is abandoned here and this byte is lost; parsing restarts at the next
                        // 0xAA.
                        ParseCnt = 0;   //清零
                    }
                    // A full frame is PayloadLen plus 4 bytes: an empty ACK is complete at 4, and
                    // a reply with 2 payload bytes at 6.
                    if (ParseCnt == ((PayloadLen) + T_BOOT_HEADER_SIZE + T_BOOT_END_SIZE))   //判断是否完成一包解析
                    {
                        
                        if (TBootDecPkg(RxBuf, ParseCnt, rx_pkg))
                        {
                            pkg[cnt] = rx_pkg;
                            cnt++;
                        }
                        // Reset even when decoding fails, so a bad frame costs only its own bytes
                        // and the search for 0xAA begins again.
                        ParseCnt = 0;
                        PayloadLen = 0;
                        // Stopping when pkg is full leaves the unread bytes in the FIFO for the
                        // next call.
                        if(cnt >= pkg.Length)
                        {
                            break;
                        }
                    }
                    else
                    {
                        //继续解析
                    }
                }
            }
            return cnt;
        }   //解析出几个完整的包


        /***********************************************
        * 含义 发送通用正确响应 
        *
        ***********************************************/
        public void TBootTxAckOK()
        {
            
            TBootTxPkgT pkg = new TBootTxPkgT();
            pkg.pkg_id = TBootIDT.TBOOT_ID_ACK_OK;
            pkg.dat_len = 0;
            TBootEncPkg(pkg);
        }

        /***********************************************
        * 含义 发送通用错误响应 
        *
        ***********************************************/
        public void TBootTxAckFailed()
        {
            TBootTxPkgT pkg = new TBootTxPkgT();
            pkg.pkg_id = TBootIDT.TBOOT_ID_ACK_FAIL;
            pkg.dat_len = 0;
            TBootEncPkg(pkg);
        }

        /***********************************************
        * 含义 发送心跳包 
        *
        ***********************************************/
        public void TBootTxHeartbeat()
        {
            TBootTxPkgT pkg = new TBootTxPkgT();
            pkg.pkg_id = TBootIDT.TBOOT_ID_HEARTBEAT;
            pkg.dat_len = TBootMsgT.TBOOT_HEARTBEAT_PLD_LEN;
            // Version 100 goes out little-endian in payload bytes 0 and 1.
            CommonLib.TypeCvt.UnShort16ToByt(TBootConfigT._T_BOOT_VER, pkg.payload, TBootMsgT.TBOOT_HEARTBEAT_VER_OFFSET);
            TBootEncPkg(pkg);
        }

        /***********************************************
        * 含义 发送固件烧写OK结果 
        *
        ***********************************************/
        public void TBootTxFmOK()
        {
            TBootTxPkgT pkg = new TBootTxPkgT();
            pkg.pkg_id = TBootIDT.TBOOT_ID_FM_OK;
            pkg.dat_len = 0;
            TBootEncPkg(pkg);
        }

        /***********************************************
        * 含义 发送固件烧写Faile结果 
        *
        ***********************************************/
        public void TBootTxFmFailed()
        {
            TBootTxPkgT pkg = new TBootTxPkgT();
            pkg.pkg_id = TBootIDT.TBOOT_ID_FM_FAILED;
            pkg.dat_len = 0;
            TBootEncPkg(pkg);
        }

        /***********************************************
        * 含义 发送固件数据写启动信号，buff大小
        *
        ***********************************************/
        public void TBootTxFmStx(uint size)
        {
            TBootTxPkgT pkg = new TBootTxPkgT();
            pkg.pkg_id = TBootIDT.TBOOT_ID_FM_WRITE_STX;
            pkg.dat_len = TBootMsgT.TBOOT_FM_WRITE_STX_PLD_LEN;
            // Firmware size in bytes, little-endian in payload bytes 0 to 3.
            CommonLib.TypeCvt.UnInt32ToByt(size, pkg.payload, TBootMsgT.TBOOT_FM_WRITE_STX_SIZE_OFFSET);
            TBootEncPkg(pkg);
        }

        /***********************************************
        * 含义 发送固件请求，请求单次分包
        *
        ***********************************************/
        public void TBootTxFmRequest(UInt16 order)
        {
            TBootTxPkgT pkg = new TBootTxPkgT();
            pkg.pkg_id = TBootIDT.TBOOT_ID_FM_REQ;
            pkg.dat_len = TBootMsgT.TBOOT_FM_REQ_PLD_LEN;
            CommonLib.TypeCvt.UnShort16ToByt(order, pkg.payload, TBootMsgT.TBOOT_FM_REQ_ORDER_OFFSET);
            TBootEncPkg(pkg);
        }

        /***********************************************
        * 含义 发送固件分包烧录命令
        *
        ***********************************************/
        public void TBootTxFmWrite(ushort order, byte[] fm)
        {
            TBootTxPkgT pkg = new TBootTxPkgT();
            pkg.pkg_id = TBootIDT.TBOOT_ID_FM_WRITE;
            // 130 bytes: a 2-byte little-endian chunk order, then the 128-byte chunk, so fm must
            // hold at least 128 bytes.
            pkg.dat_len = TBootMsgT.TBOOT_FM_WRITE_PLD_LEN;
            CommonLib.TypeCvt.UnShort16ToByt(order, pkg.payload, TBootMsgT.TBOOT_FM_WRITE_ORDER_OFFSET);
            CommonLib.Memory.ByteCpy(fm, 0, pkg.payload, TBootMsgT.TBOOT_FM_WRITE_PKG_OFFSET, 128);
            TBootEncPkg(pkg);
        }



        /***********************************************
        * 含义 获取单次文件请求信息
        *
        ***********************************************/
        public int TBootGetFmRequest(TBootRxPkgT rx_pkg)
        {
            UInt16 order = 0;
            // Returns -1 for any other packet id, otherwise the requested order from 0 to 65535.
            if (rx_pkg.pkg_id != TBootIDT.TBOOT_ID_FM_REQ)
            {
                return -1;
            }
            order = CommonLib.TypeCvt.BytToUnShort16(rx_pkg.payload, TBootMsgT.TBOOT_FM_REQ_ORDER_OFFSET);
            return order;
        }

        /***********************************************
        * 含义 获取写文件启动信号，buff大小
        *
        ***********************************************/
        public int TBootGetFmWriteStx(TBootRxPkgT rx_pkg)
        {
            uint fm_size = 0;
            // Returns -1 for other ids, otherwise the 4 little-endian payload bytes cast to int.
            if (rx_pkg.pkg_id != TBootIDT.TBOOT_ID_FM_WRITE_STX)
            {
                return -1;
            }
            fm_size = CommonLib.TypeCvt.BytToUnInt32(rx_pkg.payload, TBootMsgT.TBOOT_FM_WRITE_STX_SIZE_OFFSET);
            return (int)fm_size;
        }

        /***********************************************
        * 含义 获取固件数据包
        *
        ***********************************************/
        public int TBootGetFmWrite(TBootRxPkgT rx_pkg, byte[] fm_pkg)
        {
            UInt16 order = 0;
            // Returns -1 for other ids. Otherwise it copies the 128 chunk bytes after the 2-byte
            // order into fm_pkg and returns that order.
            if (rx_pkg.pkg_id != TBootIDT.TBOOT_ID_FM_WRITE)
            {
                return -1;
            }
            order = CommonLib.TypeCvt.BytToUnShort16(rx_pkg.payload, TBootMsgT.TBOOT_FM_WRITE_ORDER_OFFSET);
            CommonLib.Memory.ByteCpy(rx_pkg.payload, TBootMsgT.TBOOT_FM_WRITE_PKG_OFFSET, fm_pkg, 0, 128);
            return order;
        }
    }
}
