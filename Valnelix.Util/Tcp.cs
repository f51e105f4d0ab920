/*
 * Checks whether a host answers a ping and looks up a host's MAC address through ARP. The string
 * overloads parse with IPAddress.Parse, which throws on malformed text.
 */
using System.Net.NetworkInformation;
using System.Net;

namespace Valnelix.Util
{
	public static class Tcp
	{
		private static byte[] _pingPayload = {0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff,
											0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff,
											0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff,
											0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff};

		public static bool Ping(string ipaddress)
		{
			return Ping(IPAddress.Parse(ipaddress));
		}

		public static bool Ping(IPAddress ipaddress)
		{
			// http://msdn2.microsoft.com/en-us/library/system.net.networkinformation.ping.aspx

			Ping pingSender = new Ping();
			PingOptions options = new PingOptions();

			// Use the default Ttl value which is 128,
			// but change the fragmentation behavior.
			options.DontFragment = true;

			int timeout = 500;
			// Sends a single echo with a fixed 32-byte payload, the don't-fragment flag and a 500
			// ms timeout. Any status other than Success, including a timeout, gives false.
			PingReply reply = pingSender.Send(ipaddress, timeout, _pingPayload, options);

			return reply.Status == IPStatus.Success;
		}
		
		/// <summary>
		/// Returns null when PWWin32.GetMacUsingARP reports failure.
		/// </summary>
		public static MacAddress GetMacAddress(IPAddress ipaddress)
		{
			byte[] macAddr = PWWin32.GetMacUsingARP(ipaddress);
			if(null != macAddr)
				return new MacAddress(macAddr);

			return null;
		}

		public static MacAddress GetMacAddress(string ipaddress)
		{
			return GetMacAddress(IPAddress.Parse(ipaddress));
		}
	}
}
