/*
 * Tests check three things: each time assigned to Last goes into the three history queues, with
 * Last10 kept to ten entries; a URL typed without a scheme becomes an absolute http URL; and a
 * local file URL is fetched and timed like a web page.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace SpeedMonitor.Tests
{
    public class WebTimerTests
    {
        [Fact]
        public void EachTimeEntersTheHistoriesAndTheEleventhPushesTheFirstOutOfLast10()
        {
            var t = new WebTimer(new Uri("http://127.0.0.1/"));
            for (int i = 1; i <= 11; i++)
                t.Last = i;
            // With values 1 to 11, the first value falls out of Last10, which then holds 2 to 11,
            // while the larger histories keep all eleven.
            Assert.Equal(Enumerable.Range(2, 10), t.Last10);
            Assert.Equal(Enumerable.Range(1, 11), t.Last100);
            Assert.Equal(Enumerable.Range(1, 11), t.Last1000);
        }

        [Fact]
        public void AUrlTypedWithoutSchemeGetsHttp()
        {
            var t = new WebTimer();
            t.URL = new Uri("example.com/page", UriKind.Relative);
            Assert.Equal("http://example.com/page", t.URL.OriginalString);
            Assert.True(t.URL.IsAbsoluteUri);
        }

        [Fact]
        public void AFileUrlIsTimedLikeAPage()
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "ok");
            try
            {
                var t = new WebTimer(new Uri(file));
                // Polling below waits up to 100 times 100 ms, about ten seconds, before asserting
                // one time was recorded.
                t.Tick();
                // The time is recorded by the response callback on a thread-pool thread.
                for (int i = 0; i < 100 && t.Last1000.Count == 0; i++)
                    Thread.Sleep(100);
                Assert.Single(t.Last1000);
                Assert.True(t.Last >= 0, "time was " + t.Last);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
