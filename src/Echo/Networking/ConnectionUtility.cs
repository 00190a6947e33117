using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Echo.Networking
{
    /// <summary>
    /// Session IDs are the last IPv4 octet, zero-padded to four digits, and are only valid within
    /// the same /24 prefix.
    /// </summary>
    public static class ConnectionUtility
    {
        /// <summary>
        /// Returns the first IPv4 address of the host, or null if there is none.
        /// </summary>
        public static string GetLocalIpAddress()
        {
            var host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (var ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    return ip.ToString();
                }
            }

            return null;
        }

        public static string GetLocalIpAddressFromSessionId(string sessionId)
        {
            var sb = new StringBuilder();
            var splitIpAddress = GetLocalIpAddress().Split(".");

            for (int i = 0; i < splitIpAddress.Length - 1; i++)
            {
                for (int j = 0; j < splitIpAddress[i].Length; j++)
                {
                    sb.Append(splitIpAddress[i][j]);
                }

                sb.Append(".");
            }

            bool leadingZero = true;
            for (int i = 0; i < sessionId.Length; i++)
            {
                if (leadingZero && sessionId[i] == '0') continue;

                leadingZero = false;
                sb.Append(sessionId[i]);
            }

            return sb.ToString();
        }

        public static string GetSessionIdFromLocalIpAddress()
        {
            // For example, an octet of 7 becomes "0007".
            var sb = new StringBuilder(GetLocalIpAddress().Split(".")[3]);
            while (sb.Length != 4)
            {
                sb.Insert(0, '0');
            }

            return sb.ToString();
        }
    }
}
