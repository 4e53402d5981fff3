using System;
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
            await Assert.ThrowsAsync<InvalidOperationException>(() => service.SendBroadcastAsync("x"));

            service.Start();
            await service.SendBroadcastAsync("127.0.0.1:6000:1");
            service.Stop();
            await Assert.ThrowsAsync<InvalidOperationException>(() => service.SendBroadcastAsync("x"));

            service.Start();
            await service.SendBroadcastAsync("127.0.0.1:6000:2");
            service.Stop();
        }
    }
}
