/*
 * Reads firmware files whose bytes are XORed with a one-byte code. GetFmInfo decodes a 256-byte
 * block at offset 1024 into an ASCII string, and GetFmEncode copies the whole file, still encoded,
 * into a caller buffer.
 */
using System.Text;
using System.IO;

namespace T_Boot
{
    class TfuT
    {
        private const int TFU_INFO_ADDR_OFFSET = 1024;                         //版本信息地址
        private const int SD_BOOT_FIRMWARE_INFO_SIZE = 256;                     //保留区域大小
        private const byte FLASH_IAP_SECURE_CODE = 0x32;                        //加密码

        public string GetFmInfo(string path)
        {
            byte[] temp = new byte[SD_BOOT_FIRMWARE_INFO_SIZE];
            FileStream fs = File.OpenRead(path);
            fs.Seek(TFU_INFO_ADDR_OFFSET, SeekOrigin.Begin);

            fs.Read(temp, 0, SD_BOOT_FIRMWARE_INFO_SIZE);
            fs.Close();
            GetFmDecode(temp);
            return System.Text.Encoding.ASCII.GetString(temp);
        }
        public int GetFmEncode(string path, byte[] data)
        {
            int rd_num = 0;
            FileStream fs = File.OpenRead(path);
            // Returns 0 without reading when the file is larger than the buffer, so 0 stands both
            // for an empty file and for one that does not fit.
            if (data.Length < fs.Length)
            {
                fs.Close();
                return 0;
            }

            rd_num = fs.Read(data, 0, (int)fs.Length);
            fs.Close();
            return rd_num;
        }
        public void GetFmDecode(byte[] data)
        {
            //加密
            for (int i = 0; i < data.Length; i++)
            {
                // XOR with the same code is its own inverse, so this call both encodes and decodes
                // in place.
                data[i] ^= FLASH_IAP_SECURE_CODE;
            }
        }
    }
}
