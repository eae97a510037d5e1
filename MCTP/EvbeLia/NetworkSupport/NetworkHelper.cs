/*
 * Looks up the local host's first address of a requested family through DNS, and splits a
 * host:port string into its host and numeric port.
 */
namespace EvbeLia.NetworkSupport
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;

    public static class NetworkHelper
    {
        /// <summary>
        /// 由本機名稱取對應的 IP
        /// </summary>
        public static string GetLocalIP(AddressFamily addressFamily = AddressFamily.InterNetwork)
        {
            var hostEntry = Dns.GetHostEntry(String.Empty);
            // Takes the first address of the requested family, so null is returned when the host
            // has none.
            var ipAddress = hostEntry.AddressList.FirstOrDefault(a => a.AddressFamily == addressFamily);

            return ipAddress?.ToString();
        }

        /// <summary>
        /// 解析 host:port 格式。
        /// example: 10.2.1.6:8080
        /// </summary>
        public static bool TryParseNetAddress(string address, out string host, out int port)
        {
            host = "";
            port = 0;
            if (String.IsNullOrEmpty(address))
                return false;

            string[] s = address.Split(':');
            if (s.Length != 2)
                return false;

            host = s[0];
            // The host stays set even when the port fails to parse, in which case port is 0.
            return Int32.TryParse(s[1], out port);
        }
    }
}
