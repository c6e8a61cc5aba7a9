/*
 * Starts the boot manager loop on its own thread at highest priority, then runs the window on the
 * main thread until it closes. It finally aborts the manager thread, whose loop never returns by
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace T_Boot
{
    namespace source_code
    {
        namespace main
        {
            public class List_Man
            {
                /// <summary>
                /// Static lists shared between the window and the manager thread. The manager takes
                /// the first input entry and clears the list, and adds its one output object to the
                /// output list when it starts.
                /// </summary>
                public static List<source_code.TBoot_Manager.TBootManInputT> TBootManInputL = new List<source_code.TBoot_Manager.TBootManInputT>(1);
                public static List<source_code.TBoot_Manager.TBootManOutputT> TBootManOutputL = new List<source_code.TBoot_Manager.TBootManOutputT>(1);
            }
        }
    }
    static class main
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            source_code.TBoot_Manager.TBoot_Man tboot_man = new source_code.TBoot_Manager.TBoot_Man();
            System.Threading.Thread TBoot_Manager = new System.Threading.Thread(tboot_man.TBootMan);
            TBoot_Manager.Priority = System.Threading.ThreadPriority.Highest;
            TBoot_Manager.Start();

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new T_Boot_Wnd());
            TBoot_Manager.Abort();
        }
    }
}
