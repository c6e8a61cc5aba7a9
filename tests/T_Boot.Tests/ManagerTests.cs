/*
 * Runs the real manager loop once for the whole class and drives it through List_Man's shared
 * lists. Each test gets a fresh socat pty pair in a temporary directory: the manager is handed the
 * tool end, and the test reads and answers packets on the board end. Dispose sends the manager an
 * unopenable port so that it lets go of the pty, then tears the pair down. The tests cover linking
 * by heartbeat, a full chunked update ending in boot_ok, and an early FM_FAILED.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using T_Boot.source_code.main;
using T_Boot.source_code.TBoot_Manager;
using Xunit;

namespace T_Boot.Tests
{
    /// <summary>
    /// TBoot_Man as Main runs it, on one end of a socat pty pair; the test plays the board on the
    /// other end with a TBootLink of its own.
    /// </summary>
    public class ManagerTests : IDisposable
    {
        /// <summary>
        /// Static, so only one manager thread starts for all tests; its output object is the last
        /// entry it adds to TBootManOutputL.
        /// </summary>
        private static readonly TBootManOutputT Output = StartManager();
        /// <summary>
        /// A random name keeps each test's pty links apart.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly Process socat;
        private readonly TBootLink board = new TBootLink();
        private readonly TBootRxPkgT[] pkgs = new TBootRxPkgT[50];

        private static TBootManOutputT StartManager()
        {
            // Marked as a background thread so that the endless manager loop does not keep the
            // test process alive.
            Thread manager = new Thread(new TBoot_Man().TBootMan);
            manager.IsBackground = true;
            manager.Start();
            // The manager publishes its output entry asynchronously, so the test waits until it
            // appears.
            Wait(() => List_Man.TBootManOutputL.Count != 0);
            return List_Man.TBootManOutputL.Last();
        }

        private static void Wait(Func<bool> done)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done())
            {
                // Turns a hang into a failed assertion after 20 s.
                Assert.True(watch.ElapsedMilliseconds < 20000, "timed out");
                Thread.Sleep(5);
            }
        }

        public ManagerTests()
        {
            Directory.CreateDirectory(dir);
            // socat creates two linked raw ptys with echo off; bytes written to one come out of
            // the other.
            socat = Process.Start("socat", "pty,raw,echo=0,link=" + dir + "/tool pty,raw,echo=0,link=" + dir + "/board");
            // socat creates the links some time after it starts, so the test waits for both to
            // appear.
            Wait(() => File.Exists(dir + "/tool") && File.Exists(dir + "/board"));
            Assert.True(board.Usart.UartInit(dir + "/board", 115200));
            // The output object is shared, so the status left over from a previous test is reset
            // here.
            Output.status = TBootStatusT.idle;
            Output.salver_status = TBootSalverStatusT.disconnect;
        }

        public void Dispose()
        {
            // A port that cannot open makes the manager close the pty before socat goes.
            Request("/nonexistent", 0, null);
            // The manager removes inputs from the list as it takes them; an empty list means this
            // request was picked up.
            Wait(() => List_Man.TBootManInputL.Count == 0);
            // Gives the manager time to close the tool end before the board end is closed and
            // socat is killed.
            Thread.Sleep(100);
            board.Usart.Usart.Close();
            socat.Kill();
            socat.WaitForExit();
            Directory.Delete(dir, true);
        }

        private void Request(string port, int size, byte[] image)
        {
            // The image is copied into the input's fm_encode buffer, and fm_size tells the manager
            // how many of its bytes count.
            TBootManInputT input = new TBootManInputT { usart_name = port, usart_baud_rate = 115200, fm_size = size };
            if (image != null)
            {
                image.CopyTo(input.fm_encode, 0);
            }
            List_Man.TBootManInputL.Add(input);
        }

        /// <summary>
        /// Plays the board: every packet that arrives goes to answer, until done.
        /// </summary>
        private void Board(Action<TBootRxPkgT> answer, Func<bool> done)
        {
            // Each poll drains every packet that has arrived and answers it before checking done,
            // all under Wait's 20 s limit.
            Wait(() =>
            {
                int cnt = board.TBootGetPkg(pkgs);
                foreach (TBootRxPkgT pkg in pkgs.Take(cnt))
                {
                    answer(pkg);
                }
                return done();
            });
        }

        [Fact]
        public void Link_HeartbeatsArriveAndAnAnswerConnects()
        {
            TBootRxPkgT heartbeat = null;
            Request(dir + "/tool", 0, null);
            // Only the first heartbeat is kept; the ?? leaves it in place on later packets.
            Board(pkg => heartbeat = heartbeat ?? (pkg.pkg_id == TBootIDT.TBOOT_ID_HEARTBEAT ? pkg : null), () => heartbeat != null);
            Assert.Equal(new byte[] { 0x64, 0x00 }, heartbeat.payload.Take(heartbeat.dat_len));
            // Receiving the tool's heartbeats is not enough; the status stays disconnect until the
            // board sends one back.
            Assert.Equal(TBootSalverStatusT.disconnect, Output.salver_status);

            board.TBootTxHeartbeat();
            Wait(() => Output.salver_status == TBootSalverStatusT.connected);
        }

        [Fact]
        public void Update_SendsEveryChunkAndEndsInBootOk()
        {
            // 1000 bytes need 8 chunks of 128, 1024 bytes in all, and the eighth carries 104 image
            // bytes and 24 more.
            byte[] image = Enumerable.Range(0, 1000).Select(i => (byte)(i * 7)).ToArray();
            byte[] received = new byte[1024];
            byte[] chunk = new byte[128];
            int next = 0;
            Request(dir + "/tool", image.Length, image);

            Board(pkg =>
            {
                if (pkg.pkg_id == TBootIDT.TBOOT_ID_FM_WRITE_STX)
                {
                    Assert.Equal(image.Length, board.TBootGetFmWriteStx(pkg));
                    next = 0;
                    board.TBootTxFmRequest(0);
                }
                else if (board.TBootGetFmWrite(pkg, chunk) == next)
                {
                    // Stores the chunk at 128 × its order, then moves to the next order; a
                    // repeated or out-of-order chunk fails the == test and is ignored.
                    chunk.CopyTo(received, 128 * next++);
                    // After chunk 7, the eighth, the board reports FM_OK instead of requesting
                    // more.
                    if (next == 8)
                    {
                        board.TBootTxFmOK();
                    }
                    else
                    {
                        board.TBootTxFmRequest((ushort)next);
                    }
                }
            }, () => Output.status == TBootStatusT.boot_ok);

            Assert.Equal(100, Output.progress);
            // Only the first 1000 received bytes are compared, because the tail of the last chunk
            // is padding.
            Assert.Equal(image, received.Take(image.Length));
        }

        [Fact]
        public void Update_EndsInBootFailedWhenTheBoardAnswersFmFailed()
        {
            Stopwatch watch = Stopwatch.StartNew();
            Request(dir + "/tool", 300, new byte[300]);
            Board(pkg =>
            {
                if (pkg.pkg_id == TBootIDT.TBOOT_ID_FM_WRITE_STX)
                {
                    board.TBootTxFmFailed();
                }
            }, () => Output.status == TBootStatusT.boot_failed);
            Assert.True(watch.ElapsedMilliseconds < 5000, "ended by the manager's 15 s time-out, not by FM_FAILED");
        }
    }
}
