using System;
using System.Text;

namespace Valnelix.Util
{
	/// <summary>
	/// A hardware (MAC) address as returned by PWWin32.GetMacUsingARP. ToString(separator) gives the
	/// bytes as upper-case hex pairs joined by the separator, e.g. "00:1A:2B:3C:4D:5E", or
	/// "001A2B3C4D5E" with an empty separator.
	/// </summary>
	public class MacAddress
	{
		private readonly byte[] _address;

		public MacAddress(byte[] address)
		{
			if (address == null) throw new ArgumentNullException("address");
			_address = (byte[])address.Clone();
		}

		public string ToString(string separator)
		{
			StringBuilder sb = new StringBuilder(_address.Length * (2 + (separator ?? "").Length));
			for (int i = 0; i < _address.Length; i++)
			{
				if (i > 0) sb.Append(separator);
				sb.Append(_address[i].ToString("X2"));
			}
			return sb.ToString();
		}

		public override string ToString()
		{
			return ToString(":");
		}
	}
}
