/*
 * Exercises the lifecycle of UdpBroadcastService: sending needs Start, Stop blocks sending again
 * until the next Start, and a round that fails does not stop the rounds after it.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using LayuiApp;
using Xunit;

namespace Telrerix.Tests
{
    public class BroadcastTests
    {
        [Fact]
        public async Task BroadcastNeedsStartAndCanStartAgainAfterStop()
        {
            var service = new UdpBroadcastService();
            // Before Start, SendBroadcastAsync rejects the call with InvalidOperationException.
            await Assert.ThrowsAsync<InvalidOperationException>(() => service.SendBroadcastAsync("x"));

            service.Start();
            await service.SendBroadcastAsync("127.0.0.1:6000:1");
            service.Stop();
            await Assert.ThrowsAsync<InvalidOperationException>(() => service.SendBroadcastAsync("x"));

            service.Start();
            await service.SendBroadcastAsync("127.0.0.1:6000:2");
            service.Stop();
        }

        [Fact]
        public async Task BroadcastGoesOnAfterAFailedRound()
        {
            var service = new UdpBroadcastService();
            var output = new StringWriter();
            TextWriter console = Console.Out;
            string dir = Directory.GetCurrentDirectory();
            string empty = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            // Console output goes to a synchronized writer because later rounds write to it while
            // the test keeps reading the text.
            Console.SetOut(TextWriter.Synchronized(output));
            try
            {
                // no access/ folder there: the first round cannot read the port setting
                Directory.SetCurrentDirectory(empty);
                service.Start();
                // The failure text is checked with no wait, so the first round is expected to have
                // run by the time Start returns. The directory is restored at once so that later
                // rounds can read the port setting.
                Directory.SetCurrentDirectory(dir);
                Assert.Contains("定时广播异常", output.ToString());
                // Polls every 100 ms for up to 80 tries, about 8 seconds, for the text of a later
                // successful round.
                for (int i = 0; i < 80 && !output.ToString().Contains("定时广播："); i++)
                    await Task.Delay(100);
                Assert.Contains("定时广播：", output.ToString());
            }
            finally
            {
                Directory.SetCurrentDirectory(dir);
                service.Stop();
                Console.SetOut(console);
            }
        }
    }
}
