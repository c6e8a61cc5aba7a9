/*
 * Tests the main window without a message loop. One test runs the private status-timer handler by
 * reflection against an output entry it places in the shared list. The other clicks Help → About
 * and closes the modal dialog from an Application.Idle handler. Parallel runs are turned off
 * because every test class shares List_Man's static lists and the manager's state.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using T_Boot.source_code.main;
using T_Boot.source_code.TBoot_Manager;
using Xunit;

// The tests share List_Man's static lists and the manager's static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace T_Boot.Tests
{
    public class WindowTests
    {
        /// <summary>
        /// StatusTimer_Event is private, so reflection calls it directly to stand in for one timer
        /// tick.
        /// </summary>
        private static void Tick(T_Boot_Wnd wnd)
        {
            typeof(T_Boot_Wnd).GetMethod("StatusTimer_Event", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(wnd, new object[] { null, EventArgs.Empty });
        }

        [Fact]
        public void StatusTimer_ShowsTheManagersStatus()
        {
            TBootManOutputT output = new TBootManOutputT { status = TBootStatusT.booting, progress = 40 };
            // Put first in the shared list and removed in finally, so the manager's own entry,
            // which ManagerTests takes as the last one, stays in place.
            List_Man.TBootManOutputL.Insert(0, output);
            try
            {
                using (T_Boot_Wnd wnd = new T_Boot_Wnd())
                {
                    Control label = wnd.Controls.Find("Lab_UpdateStats", true)[0];
                    ProgressBar bar = (ProgressBar)wnd.Controls.Find("FmUpdateProgress", true)[0];
                    Tick(wnd);
                    Assert.Equal("Updateing...", label.Text);
                    Assert.Equal(40, bar.Value);
                    Assert.EndsWith("(Disconnect)", wnd.Text);

                    // boot_ok alone does not show success: at progress 99 the label still reads
                    // "Updateing...".
                    output.status = TBootStatusT.boot_ok;
                    output.progress = 99;
                    Tick(wnd);
                    Assert.Equal("Updateing...", label.Text);

                    // Success needs both boot_ok and progress 100, and the title follows
                    // salver_status.
                    output.progress = 100;
                    output.salver_status = TBootSalverStatusT.connected;
                    Tick(wnd);
                    Assert.Equal("Update Successful", label.Text);
                    Assert.Equal(100, bar.Value);
                    Assert.EndsWith("(Connected)", wnd.Text);

                    output.status = TBootStatusT.boot_failed;
                    // A progress of 200 leaves the bar at 100.
                    output.progress = 200;
                    Tick(wnd);
                    Assert.Equal("Update Failed", label.Text);
                    Assert.Equal(100, bar.Value);
                }
            }
            finally
            {
                List_Man.TBootManOutputL.Remove(output);
            }
        }

        [Fact]
        public void HelpAbout_OpensTheDialogAndItsButtonClosesIt()
        {
            About shown = null;
            // PerformClick on the menu item blocks while the modal About dialog runs its own loop.
            // This handler runs when that loop goes idle, finds the open dialog and clicks OK to
            // end it.
            EventHandler clickOk = (sender, e) =>
            {
                About open = Application.OpenForms.OfType<About>().FirstOrDefault();
                if (open != null)
                {
                    shown = open;
                    ((Button)open.Controls.Find("Button_Ok", true)[0]).PerformClick();
                }
            };
            using (T_Boot_Wnd wnd = new T_Boot_Wnd())
            {
                // The first top-level menu item is Help, and its first entry opens About.
                ToolStripMenuItem help = (ToolStripMenuItem)wnd.Controls.OfType<MenuStrip>().First().Items[0];
                Application.Idle += clickOk;
                help.DropDownItems[0].PerformClick();
                Application.Idle -= clickOk;
            }
            // The dialog was only recorded if the Idle handler found it, and its version label is
            // expected to contain "100".
            Assert.Contains("100", shown.Controls.Find("Lab_Version", true)[0].Text);
        }
    }
}
