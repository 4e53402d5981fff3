/*
 * Finds the machine's usable IPv4 addresses by walking each network interface that is up and is
 * not a loopback or tunnel adapter, then each unicast address on it, keeping IPv4 addresses that
 * are neither loopback nor link-local 169.254.x.x. One method stops at the first match and returns
 * it as a string. The other collects every match into a list. Both write failures to the console
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace LayuiApp
{
    /// <summary>
    /// IP地址工具类
    /// </summary>
    public static class IpHelper
    {
        /// <summary>
        /// 获取本地第一个有效IPv4地址
        /// </summary>
        public static string GetLocalIPv4Address()
        {
            try
            {
                foreach (var ni in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // Interfaces that are down, loopback or tunnel adapters are skipped whole,
                    // before their addresses are read.
                    if (ni.OperationalStatus == OperationalStatus.Up &&
                        ni.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                        ni.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                    {
                        var props = ni.GetIPProperties();
                        foreach (var addr in props.UnicastAddresses)
                        {
                            if (addr.Address.AddressFamily == AddressFamily.InterNetwork &&
                                !IPAddress.IsLoopback(addr.Address) &&
                                !addr.Address.ToString().StartsWith("169.254."))
                            {
                                // Which address wins depends on the order the operating system
                                // reports interfaces in, so on a machine with several adapters
                                // only the first qualifying one is seen.
                                return addr.Address.ToString();
                            }
                        }
                    }
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                // Both "no address found" and a failure yield an empty string, so callers cannot
                // tell the two apart.
                Console.WriteLine($"获取本地IP失败：{ex.Message}");
                return string.Empty;
            }
        }

        /// <summary>
        /// 获取所有有效的IPv4地址列表（可选扩展，返回多网卡IP）
        /// </summary>
        public static List<string> GetAllLocalIPv4Addresses()
        {
            // The list is created outside the try, so addresses gathered before an exception are
            // still returned.
            var ipList = new List<string>();
            try
            {
                foreach (var ni in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (ni.OperationalStatus == OperationalStatus.Up &&
                        ni.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                        ni.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                    {
                        var props = ni.GetIPProperties();
                        foreach (var addr in props.UnicastAddresses)
                        {
                            if (addr.Address.AddressFamily == AddressFamily.InterNetwork &&
                                !IPAddress.IsLoopback(addr.Address) &&
                                !addr.Address.ToString().StartsWith("169.254."))
                            {
                                ipList.Add(addr.Address.ToString());
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"获取所有本地IP失败：{ex.Message}");
            }
            return ipList;
        }
    }
}
