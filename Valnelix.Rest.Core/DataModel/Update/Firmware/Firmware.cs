/*
 * Holds the XML models for firmware entries. Firmware has an install state that defaults to
 * Installed, plus a version stored as text in _Version, which Version parses and formats.
 * UpgradeFirmware adds source, checksum and description fields.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Update.Firmware {

	[Serializable]
	[XmlRoot("firmware_entry")]
	[XmlType("firmware_entry")]
	public class Firmware {

		public Firmware() {
			State = UpgradeState.Installed;
		}

		[XmlElement("state")]
		public UpgradeState State { get; set; }

		[XmlElement("version")]
		public String _Version { get; set; }

		[XmlIgnore]
		public Version Version {
			// Version parses on every read, so text that is not a valid version makes the getter
			// throw.
			get { return String.IsNullOrEmpty(_Version) ? null : new Version(_Version); }
			set {
				if(value == null) {
					_Version = null;
					return;
				}
				_Version = value.ToString(value.Build < 0 ? 2 : 3);
			}
		}
	}

	[Serializable]
	[XmlType("upgrade_firmware")]
	[XmlRoot("upgrade_firmware")]
	public class UpgradeFirmware : Firmware {

		[XmlElement("src")]
		public String Source { get; set; }

		[XmlElement("md5sum")]
		public String Md5Sum { get; set; }

		[XmlElement("description")]
		public String Description { get; set; }
	}
}
