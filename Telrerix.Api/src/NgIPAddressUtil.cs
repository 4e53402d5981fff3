/*
 * Network helpers. One lists the IPv4 addresses that DNS reports for this host, and the other
 * checks whether any local TCP listener holds a port. Both swallow exceptions and return whatever
 * result they have at that point.
 */
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net;
using System.Net.Sockets;

namespace Telrerix.Api
{
    public class NgIPAddressUtil
    {
        public static List<IPAddress> getIPs()
        {
            List<IPAddress> devs = new List<IPAddress>();
            try
            {
                var host = Dns.GetHostEntry(Dns.GetHostName());
                for (int i = 0; i < host.AddressList.Length; i++)
                {
                    // Keeps IPv4 only, so IPv6 entries are skipped.
                    if (host.AddressList[i].AddressFamily == AddressFamily.InterNetwork)
                    {
                        devs.Add(host.AddressList[i]);
                    }
                }
            }
            catch { }
            return devs;
        }

        public static bool portAvailable(int port) {
            bool flag = false;
            try
            {
                IPEndPoint[] ipendPoints = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners();
                foreach (IPEndPoint endPoint in ipendPoints)
                {
                    if (endPoint.Port == port)
                    {
                        flag = true;
                        break;
                    }
                }
            }
            catch { }
            // Returns true when no listener uses the port. It also returns true when querying the
            // listeners throws, because flag stays false.
            return !flag;
        }
    }
}
