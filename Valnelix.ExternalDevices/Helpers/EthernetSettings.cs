/*
 * Connection settings that ToIniString can write out as one INI-style section.
 */
using System;

namespace Valnelix.ExternalDevices.Helpers
{
	public class EthernetSettings : DeviceSettings
	{
		public string Guid { get; set; }
		public bool ReadOnly { get; set; }
		public string Name { get; set; }
		public string Brand { get; set; }
		public string Model { get; set; }
		public string Remarks { get; set; }
		public string Host { get; set; }
		public int Port { get; set; }
		public int SocketTimeout { get; set; }
		public string Mode { get; set; }
		
		public EthernetSettings(string name): base()
		{
            Name = name;
            Model = "";
        }

		/// <summary>
		/// Builds a section headed by Name, with one CRLF-ended key=value line per setting. Null
		/// values give an empty value, Port and SocketTimeout print 0 unless set, and Guid and
		/// ReadOnly are not written.
		/// </summary>
		public string ToIniString()
		{
			string s = string.Empty;
			s += "[" + Name + "]\r\n";
			s += "Brand=" + Brand + "\r\n";
			s += "Model=" + Model + "\r\n";
			s += "Host=" + Host + "\r\n";
			s += "Port=" + Port + "\r\n";
			s += "Timeout=" + SocketTimeout  + "\r\n";
			s += "MOde=" + Mode + "\r\n";
			s += "Remarks=" + Remarks + "\r\n";
			return s;
		}
	}
}
