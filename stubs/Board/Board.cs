/*
 * Stand-in for the board's bootloader, not part of the tool: there is no real board on this
 * machine. It opens the other end of a socat pty pair through the tool's own TBootLink and Uart
 * and does the board's side of the protocol: it answers heartbeats, takes FM_WRITE_STX and the
 * FM_WRITE chunks it asks for with FM_REQ, writes the image it received to a file and answers
 * FM_OK, or FM_FAILED when the image is larger than its flash.
 * Usage: mono Board.exe PORT OUTPUT_FILE [FLASH_SIZE]
 */
using System;
using System.IO;
using System.Threading;
using T_Boot.source_code.TBoot_Manager;

namespace T_Boot.Board
{
    static class Board
    {
        static int Main(string[] args)
        {
            long flash_size = (args.Length > 2) ? long.Parse(args[2]) : long.MaxValue;
            TBootLink link = new TBootLink();
            TBootRxPkgT[] rx_pkgs = new TBootRxPkgT[50];
            byte[] chunk = new byte[128];
            byte[] image = null;
            int size = 0;
            int next = 0;
            bool linked = false;

            link.TBootInit();
            if (!link.Usart.UartInit(args[0], 115200))
            {
                Console.WriteLine("board: cannot open " + args[0]);
                return 1;
            }
            Console.WriteLine("board: listening on " + args[0]);
            while (true)
            {
                int cnt = link.TBootGetPkg(rx_pkgs);
                for (int i = 0; i < cnt; i++)
                {
                    int stx_size = link.TBootGetFmWriteStx(rx_pkgs[i]);
                    int order = link.TBootGetFmWrite(rx_pkgs[i], chunk);
                    if (rx_pkgs[i].pkg_id == TBootIDT.TBOOT_ID_HEARTBEAT)
                    {
                        if (!linked)
                        {
                            Console.WriteLine("board: heartbeat, answering heartbeats from now on");
                            linked = true;
                        }
                        link.TBootTxHeartbeat();
                    }
                    else if ((rx_pkgs[i].pkg_id == TBootIDT.TBOOT_ID_FM_WRITE_STX) && ((uint)stx_size > flash_size))
                    {
                        Console.WriteLine("board: start for " + (uint)stx_size + " bytes, over the flash size " + flash_size + ": FM_FAILED");
                        image = null;
                        link.TBootTxFmFailed();
                    }
                    else if (rx_pkgs[i].pkg_id == TBootIDT.TBOOT_ID_FM_WRITE_STX)
                    {
                        Console.WriteLine("board: start for " + stx_size + " bytes, asking for chunk 0");
                        size = stx_size;
                        image = new byte[(size + 127) / 128 * 128];
                        next = 0;
                        link.TBootTxFmRequest(0);
                    }
                    else if ((image != null) && (order == next))
                    {
                        Array.Copy(chunk, 0, image, order * 128, 128);
                        next++;
                        if (next * 128 < size)
                        {
                            Console.WriteLine("board: chunk " + order + " kept, asking for chunk " + next);
                            link.TBootTxFmRequest((ushort)next);
                        }
                        else
                        {
                            using (FileStream fs = File.Create(args[1]))
                            {
                                fs.Write(image, 0, size);
                            }
                            Console.WriteLine("board: chunk " + order + " kept, " + size + " bytes written to " + args[1] + ": FM_OK");
                            image = null;
                            link.TBootTxFmOK();
                        }
                    }
                }
                Thread.Sleep(1);
            }
        }
    }
}
