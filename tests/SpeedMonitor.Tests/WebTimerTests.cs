using System;
using System.Linq;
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
    }
}
