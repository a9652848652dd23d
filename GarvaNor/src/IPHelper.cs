/*
 * Returns the IPv4 addresses that DNS gives for this machine's host name, leaving out IPv6 ones.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace GarvaNor
{
    public class IPHelper
    {
        /// <summary>
        /// 取得區域IP
        /// </summary>
        public static IPAddress[] GetLocalIP()
        {
            IPHostEntry ipEntry = Dns.GetHostEntry(Dns.GetHostName());
            return ipEntry.AddressList.Where(a => a.AddressFamily == AddressFamily.InterNetwork).ToArray();
        }
    }
}
