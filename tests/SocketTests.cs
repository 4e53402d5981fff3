/*
 * Drives the NgSocket singleton over real loopback TCP connections. The test class is its own
 * IReceivedNewData callback, so each stored message's time lands in a blocking queue. The tests
 * send HL7 and U5160 messages and wait for their times, restart the listener while its port is
 * taken, race stops against connecting clients, and check that the auto-start setting keeps a new
 * instance stopped. The tests using the singleton leave it running, and the first clears the
 * callback when done.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Telrerix.Data;
using Telrerix.Data.dao;
using Telrerix.Socket;
using Xunit;
using static Telrerix.Tests.TestSupport;

namespace Telrerix.Tests
{
    public class SocketTests : IReceivedNewData
    {
        /// <summary>
        /// Filled from the listener's thread and drained by Next with a 10-second timeout, so a
        /// lost message fails the test instead of hanging it.
        /// </summary>
        private readonly BlockingCollection<DateTime> received = new BlockingCollection<DateTime>();

        public void ReceivedNewData(DateTime date) { received.Add(date); }

        /// <summary>
        /// ReadByte blocks until the listener answers or closes, so Send does not return before the
        /// message has been taken in.
        /// </summary>
        private static void Send(int port, string text)
        {
            using (var client = new TcpClient("127.0.0.1", port))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                client.GetStream().Write(bytes, 0, bytes.Length);
                client.GetStream().ReadByte();
            }
        }

        private DateTime Next()
        {
            Assert.True(received.TryTake(out DateTime date, 10000), "no new data reported");
            return date;
        }

        [Fact]
        public void ListenerStoresHl7AndU5160MessagesAndRestartsOnAFreePort()
        {
            // The shared instance is expected to be running already, as the IsRun assertion shows.
            NgSocket socket = NgSocket.getInstance();
            socket.ReceivedNewData = this;
            try
            {
                Assert.True(socket.IsRun);
                string seq = new Random().Next(100000).ToString();
                Send(socket.Port, "\u000b" + Hl7("K-1", "20240506070809", seq, "OBX|1|NM|Urea|BUN|7|mmol/L|2-8|N") + "\u001c\r");
                Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), Next());
                Send(socket.Port, "MSH|^~\\&|TALROLIO|U5160|||20240607080910||ORU^R01|5|P^T|2.3.1|" + seq + "||||CN\r"
                    + "PID|1|X|||Wu^Mimi||20200101|F\rOBR|1|Chem|T-56||||20240607080910||||||||Serum\rOBX|1|NM|Albumin|ALB|30.5|g/L|25-40|N\r");
                Assert.Equal(new DateTime(2024, 6, 7, 8, 9, 10), Next());
                SampleDAO samples = DataHelp.getInstance().getDAO<SampleDAO>();
                // The stored key is the MD5 of the sending application, facility and sequence
                // number joined: 'AnalyserX' + 'M01' + seq.
                Assert.Equal("K-1", samples.GetOne(Telrerix.Api.MD5Utils.encryption("AnalyserXM01" + seq)).SampleID);

                int port = socket.Port;
                socket.stop();
                Assert.False(socket.IsRun);
                // Another listener holds the old port, so start must move to a higher free port,
                // where messages still arrive.
                var taken = new TcpListener(IPAddress.Any, port);
                taken.Start();
                try
                {
                    socket.start();
                    Assert.True(socket.IsRun);
                    Assert.True(socket.Port > port);
                    Send(socket.Port, Hl7("K-2", "20240708091011", seq + "1", "OBX|1|NM|Urea|BUN|7|mmol/L|2-8|N"));
                    Assert.Equal(new DateTime(2024, 7, 8, 9, 10, 11), Next());
                }
                finally
                {
                    // Once the blocker is released, start returns to the original port. A second
                    // start on the running listener keeps that port.
                    socket.stop();
                    taken.Stop();
                    socket.start();
                }
                Assert.Equal(port, socket.Port);
                socket.start();
                Assert.Equal(port, socket.Port);
            }
            finally { socket.ReceivedNewData = null; }
        }

        [Fact]
        public void StopWhileAnalysersConnectLeavesTheProcessRunning()
        {
            NgSocket socket = NgSocket.getInstance();
            // Twenty rounds with 0-3 ms delays let clients connect before, during and after stop.
            for (int round = 0; round < 20; round++)
            {
                if (!socket.IsRun) socket.start();
                int port = socket.Port;
                var clients = new Thread[3];
                for (int c = 0; c < clients.Length; c++)
                {
                    // Refused connections are ignored; only the listener's handling of the race
                    // matters.
                    clients[c] = new Thread(() => { try { new TcpClient("127.0.0.1", port).Close(); } catch (SocketException) { } });
                    clients[c].Start();
                }
                Thread.Sleep(round % 4);
                socket.stop();
                foreach (Thread client in clients) client.Join();
            }
            // a receive thread that failed on a closed socket would have ended the test process by now
            Thread.Sleep(1000);
            socket.start();
            Assert.True(socket.IsRun);
        }

        [Fact]
        public void AutoStartSettingOtherThanZeroKeepsTheListenerStopped()
        {
            SetConfig("_lis_auto_start_", "1");
            try
            {
                // A new instance built through the non-public constructor reads _lis_auto_start_;
                // a value of 1 leaves it stopped. The setting goes back to 0 afterwards.
                var fresh = (NgSocket)Activator.CreateInstance(typeof(NgSocket), true);
                Assert.False(fresh.IsRun);
            }
            finally { SetConfig("_lis_auto_start_", "0"); }
        }
    }
}
