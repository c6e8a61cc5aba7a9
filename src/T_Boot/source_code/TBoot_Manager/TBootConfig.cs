using System;

namespace T_Boot.source_code.TBoot_Manager
{
    //payload 数据长度 小于TBOOT_MAX_PAYLOAD_SIZE
    class TBootConfigT
    {
        /// <summary>
        /// With a 3-byte header and 1-byte checksum, the largest frame is 204 bytes, which still
        /// fits in a byte length.
        /// </summary>
        public const int T_BOOT_MAX_PAYLOAD_SIZE = 200;
        /// <summary>
        /// Sent in every heartbeat as 2 little-endian bytes.
        /// </summary>
        public const UInt16 _T_BOOT_VER = 100;     //版本信息 2字节
    }

    /*
     * 与应用端约定包类型
     * xx : 代表与标识下包类型有关
     * xx_len : 代表不同包类型的payload长度
     */
    public class TBootIDT
    {

        public const byte TBOOT_ID_HEARTBEAT = 0x00;	    //心跳                  xx_len : 0x02
        public const byte TBOOT_ID_ACK_OK = 0x0A;		    //通用正确相应          xx_len : 0x00
        public const byte TBOOT_ID_ACK_FAIL = 0x0B;			//通用错误相应          xx_len : 0x00
        public const byte TBOOT_ID_FM_WRITE_STX = 0x1F;     //固件写入启动信号      xx_len : 0x04
        public const byte TBOOT_ID_FM_WRITE = 0x20;			//固件写入命令          xx_len : 0x02 + 分包数据
        public const byte TBOOT_ID_FM_REQ = 0x21;			//请求固件命令          xx_len : 0x02 分包数量
        public const byte TBOOT_ID_FM_OK = 0x34;			//固件烧写正确应答      xx_len : 0x00
        public const byte TBOOT_ID_FM_FAILED = 0x35;		//固件烧写错误应答      xx_len : 0x00
    }

    //TBootPkg head offset
    class TBootMsgT
    {
        public const byte TBOOT_FM_WRITE_STX_PLD_LEN  = 0x04;   //payload len
        public const byte TBOOT_FM_WRITE_STX_SIZE_OFFSET = 0x00;

        /// <summary>
        /// 2-byte chunk order plus 128 data bytes gives 130, below the 200 payload limit.
        /// </summary>
        public const byte TBOOT_FM_WRITE_PLD_LEN  = (2 + 128);
        public const byte TBOOT_FM_WRITE_ORDER_OFFSET  = 0x00;
        public const byte TBOOT_FM_WRITE_PKG_OFFSET  = 0x02;


        public const byte TBOOT_FM_REQ_PLD_LEN = 0x02;
        public const byte TBOOT_FM_REQ_ORDER_OFFSET = 0x00;

        public const byte TBOOT_FM_WRITE_OK_PLD_LEN = 0x00;
        public const byte TBOOT_FM_WRITE_FAILED_PLD_LEN = 0x00;

        public const byte TBOOT_HEARTBEAT_PLD_LEN = 0x02;
        public const byte TBOOT_HEARTBEAT_VER_OFFSET = 0x00;

    }

    //rx接收数据结构体
    public class TBootRxPkgT
    {
        public byte pkg_id; //标识符
        public byte dat_len;
        /// <summary>
        /// Always 200 bytes regardless of dat_len. Only the first dat_len bytes are meaningful.
        /// </summary>
        public byte[] payload = new byte[TBootConfigT.T_BOOT_MAX_PAYLOAD_SIZE];
    };

    //tx发送数据结构体
    public class TBootTxPkgT
    {
        public byte pkg_id; //标识符
        public byte dat_len;
        public byte[] payload = new byte[TBootConfigT.T_BOOT_MAX_PAYLOAD_SIZE];
    };
}
