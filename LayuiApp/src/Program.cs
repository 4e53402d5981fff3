using System;
using log4net.Config;
using Telrerix.Socket;

namespace LayuiApp
{
    /// <summary>
    /// The program's start without its WPF shell: log4net from App.config (logs/LayuiApp.log, warnings
    /// also on the console), the TCP listener and the UDP broadcast, both stopped when Enter is pressed.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            XmlConfigurator.Configure();
            NgSocket socket = NgSocket.getInstance();
            socket.SocketStateChangedListener = new ConsoleSocketStateListener();
            UdpBroadcastService broadcast = new UdpBroadcastService();
            broadcast.Start();
            Console.WriteLine((socket.IsRun ? "LIS listening on port " + socket.Port : "LIS not started (_lis_auto_start_)") + ". Press Enter to stop.");
            Console.ReadLine();
            broadcast.Stop();
            socket.stop();
            Console.WriteLine("LIS stopped.");
        }
    }

    /// <summary>Tells on the console when an analyser connects and when the listener stops.</summary>
    public class ConsoleSocketStateListener : ISocketStateChangedListener
    {
        public void SocketConnected(bool flag)
        {
            Console.WriteLine(flag ? "Analyser connected." : "Listener stopped.");
        }
    }
}
