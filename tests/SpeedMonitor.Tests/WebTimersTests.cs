/*
 * Tests for WebTimers use a local HttpListener and temporary files. Enabled fetching times a
 * deliberately slow served URL, records -1 for a port with no listener, and stops recording once
 * disabled. Saved URLs load back in order, with bad lines skipped and a default when the file is
 * missing. ClearData empties every history. Pump runs this thread's dispatcher by hand, because
 * the DispatcherTimer only ticks while a dispatcher frame is running.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Threading;
using Xunit;

namespace SpeedMonitor.Tests
{
    public class WebTimersTests
    {
        /// <summary>
        /// Binding to port 0 lets the system choose an unused port, and stopping the listener frees
        /// that port for a later listener, or leaves it with nothing listening.
        /// </summary>
        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// Runs the dispatcher of this thread, and so the WebTimers' DispatcherTimer, for a while.
        /// </summary>
        private static void Pump(double seconds)
        {
            // PushFrame blocks and runs queued dispatcher work, including WebTimers ticks, until
            // the stop timer sets Continue to false after the given seconds.
            var frame = new DispatcherFrame();
            var stop = new DispatcherTimer { Interval = TimeSpan.FromSeconds(seconds) };
            stop.Tick += (s, e) => { stop.Stop(); frame.Continue = false; };
            stop.Start();
            Dispatcher.PushFrame(frame);
        }

        [Fact]
        public void EnabledFetchingTimesEachUrlEveryIntervalUntilDisabled()
        {
            // Each response is held back this many milliseconds, so every time recorded for the
            // served URL must be at least 200.
            const int delay = 200;
            var served = "http://127.0.0.1:" + FreePort() + "/";
            var listener = new HttpListener();
            listener.Prefixes.Add(served);
            listener.Start();
            // This background thread answers requests one at a time with a two-byte body; closing
            // the listener makes GetContext throw, and the catch ends the loop.
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var ctx = listener.GetContext();
                        Thread.Sleep(delay);
                        ctx.Response.OutputStream.Write(new byte[] { 111, 107 }, 0, 2);
                        ctx.Response.Close();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            try
            {
                var timers = new WebTimers();
                var ok = new WebTimer(new Uri(served));
                // A second free port has no listener, so every fetch of this URL fails and records
                // -1.
                var down = new WebTimer(new Uri("http://127.0.0.1:" + FreePort() + "/"));
                timers.Timers.Add(ok);
                timers.Timers.Add(down);
                timers.Frequency = 1;
                timers.Enabled = true;
                // Pumps at most 20 half-second frames, about ten seconds in all, stopping early
                // once both URLs have at least two times.
                for (int i = 0; i < 20 && (ok.Last1000.Count < 2 || down.Last1000.Count < 2); i++)
                    Pump(0.5);
                timers.Enabled = false;
                // A fetch already started may still finish; after that nothing more is recorded.
                Pump(1);

                Assert.True(ok.Last1000.Count >= 2 && down.Last1000.Count >= 2, "each URL fetched at least twice");
                Assert.All(ok.Last1000, t => Assert.True(t >= delay, "time was " + t));
                // Last matches the newest entry, the most recently enqueued one, of each queue.
                Assert.Equal(ok.Last, ok.Last10.Last());
                Assert.Equal(ok.Last, ok.Last100.Last());
                Assert.Equal(ok.Last, ok.Last1000.Last());
                Assert.All(down.Last1000, t => Assert.Equal(-1, t));

                // The counts are taken after the one-second drain and must not grow during 2.5
                // more seconds of pumping.
                int okCount = ok.Last1000.Count, downCount = down.Last1000.Count;
                Pump(2.5);
                Assert.Equal(okCount, ok.Last1000.Count);
                Assert.Equal(downCount, down.Last1000.Count);
            }
            finally
            {
                listener.Close();
            }
        }

        [Fact]
        public void SavedUrlsLoadBackInOrderWithDefaultAndSkippedLines()
        {
            var file = Path.GetTempFileName();
            try
            {
                var saved = new WebTimers();
                saved.Timers.Add(new WebTimer(new Uri("http://b.example/x")));
                // The timer built without arguments does not come back from the file; only the two
                // given URLs load, in saved order.
                saved.Timers.Add(new WebTimer());
                saved.Timers.Add(new WebTimer(new Uri("http://a.example/")));
                saved.SaveURLs(file);
                var loaded = new WebTimers();
                loaded.LoadURLs(file);
                Assert.Equal(new[] { "http://b.example/x", "http://a.example/" }, loaded.Timers.Select(t => t.URL.OriginalString));

                // Text that is not an absolute URI and an empty line are both skipped when
                // loading.
                File.WriteAllLines(file, new[] { "http://a.example/", "not a uri", "" });
                var skipped = new WebTimers();
                skipped.LoadURLs(file);
                Assert.Equal(new[] { "http://a.example/" }, skipped.Timers.Select(t => t.URL.OriginalString));
            }
            finally
            {
                File.Delete(file);
            }

            var first = new WebTimers();
            first.LoadURLs(file);
            Assert.Equal(new[] { "http://www.google.com/" }, first.Timers.Select(t => t.URL.OriginalString));
        }

        [Fact]
        public void ClearDataEmptiesEveryTimersHistories()
        {
            var timers = new WebTimers();
            timers.Timers.Add(new WebTimer(new Uri("http://a.example/")));
            timers.Timers.Add(new WebTimer(new Uri("http://b.example/")));
            // Setting Last puts 5 into all three histories of each timer before ClearData runs.
            foreach (var t in timers.Timers)
                t.Last = 5;
            timers.ClearData();
            Assert.All(timers.Timers, t =>
            {
                Assert.Empty(t.Last10);
                Assert.Empty(t.Last100);
                Assert.Empty(t.Last1000);
            });
        }
    }
}
