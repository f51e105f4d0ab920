/*
 * Maps a hostname to one IP address. The alias table set by SetIpTable is consulted first, then
 * the text is parsed as a literal address, and only then is DNS asked. Any failure yields null.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace Valnelix.IO.Remote
{
	/* PROXY
	 * Interface for resolving local hostnames to IP addresses.
	 * For TCP-sockets its only necessary to mention hostname instead of IP-
	 * address, makes some life easier.
	 */
	public static class IPResolver
	{
		private static Dictionary<string, string> IPHostTable = new Dictionary<string, string>();
		
		public static void SetIpTable(Dictionary<string, string> tbl)
		{
			lock (IPHostTable)
			{
				// Stores a copy, so later changes to the caller's dictionary have no effect; null
				// empties the table.
				IPHostTable = tbl != null ? new Dictionary<string, string>(tbl) : new Dictionary<string, string>();
			}
		}

		public static IPAddress Resolve(string hostname)
		{
			try
			{
				string host;
				lock (IPHostTable)
					if (IPHostTable.TryGetValue(hostname, out host))
						hostname = host;
				IPAddress addr = null;
				if (IPAddress.TryParse(hostname, out addr))
					return addr;
				IPHostEntry ipHost = Dns.GetHostEntry(hostname);
				foreach (IPAddress ad in ipHost.AddressList)
					return ad;
				return null;
			}
			catch(Exception)
			{
				return null;
			}
		}
	}
}
