/*
 * Periodically broadcasts this host's IPv4 address, a configured port and a millisecond UTC
 * timestamp over UDP to port 9090, and lets callers broadcast arbitrary text the same way. Start
 * binds one UdpClient and launches the timed loop. Stop cancels the loop through the shared
 * CancellationTokenSource, waits for it, then closes the socket and clears the fields so Start can
 * run again. SendBroadcastAsync requires Start first.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Telrerix.Data;
using Telrerix.Data.dao;

namespace LayuiApp
{
    public class UdpBroadcastService
    {
        private const int BroadcastPort = 9090; // 广播端口
        private UdpClient _udpClient;
        private CancellationTokenSource _cts;
        private static readonly string _broadcastAddress = System.Configuration.ConfigurationManager.AppSettings["BroadcastAddress"];
        /// <summary>
        /// The target is read once per type from App.config; when the setting is absent the limited
        /// broadcast address is used, and a value IPAddress.Parse rejects makes construction throw.
        /// </summary>
        private readonly IPAddress _broadcastIp = _broadcastAddress == null ? IPAddress.Broadcast : IPAddress.Parse(_broadcastAddress); // 255.255.255.255 unless App.config sets BroadcastAddress
        private ConfigDAO ud = (ConfigDAO)DataHelp.getInstance().getDAO(typeof(ConfigDAO));

        private static readonly DateTime _unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        // 存储定时广播任务，以便在Stop时取消
        private Task _timedBroadcastTask;
        /// <summary>
        /// 启动广播监听
        /// </summary>
        public void Start()
        {
            // A second Start while running is ignored, so only one socket and one loop exist.
            if (_udpClient != null) return;

            _cts = new CancellationTokenSource();
            // Binding port 9090 on all interfaces makes the sender use the same port it targets,
            // and EnableBroadcast must be set before sending to a broadcast address.
            _udpClient = new UdpClient(new IPEndPoint(IPAddress.Any, BroadcastPort))
            {
                EnableBroadcast = true
            };
            Console.WriteLine("UDP广播服务已启动");

            _timedBroadcastTask = RunTimedBroadcastAsync(5000);
        }

        /// 获取当前UTC时间戳（纳秒）
        public static long GetUtcTimeStampNanoseconds()
        {
            // Each tick is 100 ns, so 3 ticks since the epoch give 300.
            return (DateTime.UtcNow.Ticks - _unixEpoch.Ticks) * 100;
        }


        /// <summary>
        /// 定时广播核心逻辑：每隔指定毫秒发送固定格式广播
        /// </summary>
        /// <param name="intervalMs">广播间隔（毫秒）</param>
        private async Task RunTimedBroadcastAsync(int intervalMs )
        {
            try
            {
               
                while (!_cts.IsCancellationRequested)
                {
                    // one failed round is reported and the next round runs as usual
                    try
                    {
                        var port = ud.GetConfigByName("_lis_port_")?.Value;
                        if (string.IsNullOrEmpty(port))
                        {
                            // When the config entry named "_lis_port_" is missing or empty, the
                            // port falls back to 6000.
                            port = "6000";
                        }

                        var ip = IpHelper.GetLocalIPv4Address();
                        var message = ip + ":" + port + ":" + TimeStampHelper.GetUtcTimeStampMilliseconds();
                        byte[] data = Encoding.UTF8.GetBytes(message);

                        await _udpClient.SendAsync(data, data.Length, new IPEndPoint(_broadcastIp, BroadcastPort));

                        Console.WriteLine($"定时广播：{message}");
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"定时广播异常：{ex.Message}");
                    }

                    // The delay takes no token, so cancellation is only noticed after the current
                    // wait, up to one interval later.
                    await Task.Delay(intervalMs);
                }
            }
            catch (OperationCanceledException)
            {
                Console.WriteLine("定时广播任务已取消");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"定时广播异常：{ex.Message}");
            }
        }

        /// <summary>
        /// 发送广播
        /// </summary>
        public async Task SendBroadcastAsync(string message)
        {
            if (_udpClient == null)
                throw new InvalidOperationException("UDP服务未启动");

            byte[] data = Encoding.UTF8.GetBytes(message);
            await _udpClient.SendAsync(data, data.Length, new IPEndPoint(_broadcastIp, BroadcastPort));
        }

        /// <summary>
        /// 停止监听
        /// </summary>
        public void Stop()
        {
            // 取消定时广播任务
            _cts?.Cancel();

            // 等待定时任务退出
            if (_timedBroadcastTask != null)
            {
                // A ten-second limit covers the five-second delay; if the wait times out, Stop
                // continues and closes the socket anyway.
                _timedBroadcastTask.Wait(10000);
            }

            // 关闭UDP客户端
            if (_udpClient != null)
            {
                try
                {
                    _udpClient.Close();
                }
                catch { }
                finally
                {
                    // The field is cleared even when Close throws, which lets a later Start create
                    // a new socket.
                    _udpClient = null;
                }
            }

            // 释放资源
            if (_cts != null)
            {
                _cts.Dispose();
                _cts = null;
            }
            _timedBroadcastTask = null;
            Console.WriteLine("UDP广播服务已停止");
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
