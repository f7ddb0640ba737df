/*
 * Resolves this machine's own host name through DNS to find a local IPv4 address.
 */
using System.Net;
using System.Net.Sockets;

namespace DalneTec.Devices.IOModules.Beckhoff.Utilities;

public static class NetworkHelper
{
    /// <summary>
    /// Takes the first IPv4 entry in resolver order, or null when none is listed.
    /// </summary>
    public static IPAddress? GetLocalIpAddress()
    {
        var host = Dns.GetHostEntry(Dns.GetHostName());
        foreach (var ip in host.AddressList)
        {
            if (ip.AddressFamily == AddressFamily.InterNetwork)
            {
                return ip;
            }
        }
        return null;
    }
}
