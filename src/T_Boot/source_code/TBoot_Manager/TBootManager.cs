/*
 * Runs the boot manager loop. It takes a task from the shared input list, opens the serial port,
 * and then either flashes firmware or keeps the device link alive with heartbeats. Flashing sends
 * a start signal until the device answers, then serves each chunk the device requests until it
 * reports success or failure. Along the way it updates the progress and status in the shared
 * output object. Between tasks, any valid packet marks the device connected, and a heartbeat with
 * no reply before the next one marks it disconnected.
 */
using System;
using System.Linq;

namespace T_Boot.source_code.TBoot_Manager
{
    class TBootManConfigT
    {
        /// <summary>
        /// 512000 bytes, which is 4000 chunks of 128.
        /// </summary>
        public const int TBOOT_MAX_FM_SIZE = 500 * 1024;//最大500KB
    }

    public class TBootManInputT
    {
       public string usart_name;
       public int usart_baud_rate;
       /// <summary>
       /// 0 means open the port without flashing.
       /// </summary>
       public int fm_size;
       public byte[] fm_encode = new byte[TBootManConfigT.TBOOT_MAX_FM_SIZE];
    }

    public  class TBootManOutputT
    {
        public TBootStatusT status = TBootStatusT.idle;
        public byte progress = 0;
        public TBootSalverStatusT salver_status = TBootSalverStatusT.disconnect;
    }

    class TBoot_Man
    {
        /// <summary>
        /// Static fields, so every TBoot_Man shares one link, one input and one output.
        /// </summary>
        private static TBootLink TbootLinker = new TBootLink();
        
        private static TBootManInputT TBootManInput = new TBootManInputT();
        private static TBootManOutputT TBootManOutput = new TBootManOutputT();

        public void TBootManInit()
        {
            TbootLinker.TBootInit();
            TBootManOutput.progress = 0;
            TBootManOutput.status = TBootStatusT.idle;
            TBootManOutput.salver_status = TBootSalverStatusT.disconnect;
            // Publishes the same output object the loop updates, so readers of the list see status
            // and progress change in place.
            source_code.main.List_Man.TBootManOutputL.Add(TBootManOutput);
        }
        public void TBootMan()
        {
            TBootRxPkgT[] rx_pkgs = new TBootRxPkgT[50];
            UInt32 tick = 0;
            bool rx_since_heartbeat = false;
            TBootManInit();
            while (true)
            {
                //发送控制
                if(source_code.main.List_Man.TBootManInputL.Count != 0)//有新的任务输入
                {
                    // Only the first queued task is used; any others are dropped by Clear.
                    TBootManInput = source_code.main.List_Man.TBootManInputL.First();
                    source_code.main.List_Man.TBootManInputL.Clear();
                    // A failed open sets idle. A successful open with fm_size 0 leaves status as
                    // it was and only changes the port.
                    if (TbootLinker.Usart.UartInit(TBootManInput.usart_name, TBootManInput.usart_baud_rate))//端口打开成功
                    {
                        if(TBootManInput.fm_size != 0)
                        {
                            TBootManOutput.status = TBootStatusT.booting;
                        }
                    }
                    else
                    {
                        TBootManOutput.status = TBootStatusT.idle;
                    }
                }
                if (TBootManOutput.status == TBootStatusT.booting)
                {
                    // Flashing blocks this loop until it ends, so meanwhile no heartbeats go out
                    // and no packets are parsed here.
                    if(TBootManFmTx(TBootManInput.fm_encode, TBootManInput.fm_size) == false)
                    {
                        TBootManOutput.status = TBootStatusT.boot_failed;
                    }
                    else
                    {
                        // The status stays boot_ok or boot_failed until a new task changes it.
                        TBootManOutput.status = TBootStatusT.boot_ok;
                    }
                }
                else if((tick % 20) == 0)
                {
                    // No packet since the last heartbeat, 20 ticks ago: the device is gone.
                    if (!rx_since_heartbeat)
                    {
                        TBootManOutput.salver_status = TBootSalverStatusT.disconnect;
                    }
                    rx_since_heartbeat = false;
                    // With 10 ms sleeps, heartbeats go out every 20 passes, at least 200 ms apart.
                    TbootLinker.TBootTxHeartbeat();
                }
                
                //接收业务
                int cnt = 0;
                // Parses up to 50 packets per pass from the bytes received since the last call.
                cnt = TbootLinker.TBootGetPkg(rx_pkgs);
                int i = 0;
                for (i = 0; i < cnt; i++)
                {
                    switch(rx_pkgs[i].pkg_id)
                    {
                        default:
                            // Any valid packet marks the device connected, until a heartbeat goes
                            // unanswered.
                            rx_since_heartbeat = true;
                            TBootManOutput.salver_status = TBootSalverStatusT.connected;
                            break;
                    }
                }
                tick++;
                System.Threading.Thread.Sleep(10);
            }
        }

        private bool TBootManFmTx(byte[] fm_encode, int size)
        {
            // Slots for the largest firmware; only the first fm_pkt_cnt are filled.
            CommonLib.BytPkt128T[] fm_data_splited = new CommonLib.BytPkt128T[TBootManConfigT.TBOOT_MAX_FM_SIZE/128];
            TBootRxPkgT[] rx_pkgs = new TBootRxPkgT[50];
            int rx_pkgs_idx = 0;
            int rx_cnt = 0;
            int fm_pkt_cnt;
            // The chunk count is the progress denominator.
            fm_pkt_cnt = CommonLib.Memory.ByteSplit_128(fm_encode, size, fm_data_splited);

            // Clearing the rings drops bytes left over from heartbeats, so the first packet parsed
            // is a reply to the start signal.
            TbootLinker.Usart.FiFo.FiFoReset();     //清空串口缓存区
            TBootManOutput.progress = 0;
            CommonLib.OverTimeT ToTimer = new CommonLib.OverTimeT(15000);    //15000ms 超时判定
            while (true)
            {
                // Resends the start signal every 100 ms until any valid packet arrives, and gives
                // up after 15 s.
                TbootLinker.TBootTxFmStx((uint)size);                       //发送启动信号
                System.Threading.Thread.Sleep(100);

                rx_cnt = TbootLinker.TBootGetPkg(rx_pkgs);
                if (rx_cnt > 0)
                {
                    break;  //成功进入
                }
                if(ToTimer.IsTimeout() == true)
                {
                    return false;
                }
            }
            TbootLinker.TBootTxFmStx((uint)size);                                   //(协议兼容性的问题) 未回复一次
            while (true)
            {
                // A new 500 ms timer each round: flashing fails if any wait for the device's next
                // packet takes longer.
                CommonLib.OverTimeT OkTimeoutTimer = new CommonLib.OverTimeT(500);              //500ms 应答延时最大500ms
                rx_cnt = 0;
                while (rx_cnt == 0)
                {
                    rx_cnt = TbootLinker.TBootGetPkg(rx_pkgs);
                    if (OkTimeoutTimer.IsTimeout() == true)
                    {
                        return false;
                    }
                    System.Threading.Thread.Sleep(5);
                }

                rx_pkgs_idx = 0;
                while (rx_pkgs_idx < rx_cnt)
                {
                    switch (rx_pkgs[rx_pkgs_idx].pkg_id)
                    {
                        case TBootIDT.TBOOT_ID_FM_REQ:
                            int pkg_order = TbootLinker.TBootGetFmRequest(rx_pkgs[rx_pkgs_idx]);
                            if (pkg_order < fm_data_splited.Length)
                            {
                                TbootLinker.TBootTxFmWrite((ushort)pkg_order, fm_data_splited[pkg_order].split_pkt);
                            }
                            // Progress counts chunks served. A 300-byte file has 3 chunks, and
                            // requests for orders 0, 1 and 2 give 33, 66 and 100.
                            TBootManOutput.progress = (byte)(((pkg_order + 1) *100)/ fm_pkt_cnt);    //更新进度
                            break;
                        // FM_OK or FM_FAILED ends flashing at once, and packets after it in
                        // rx_pkgs are not examined.
                        case TBootIDT.TBOOT_ID_FM_OK:
                            TBootManOutput.progress = 100;    //结尾100；
                            return true;
                        case TBootIDT.TBOOT_ID_FM_FAILED:
                            return false;
                        default:
                            break;
                    }
                    rx_pkgs_idx++;
                }
            }
        }
    }
}
