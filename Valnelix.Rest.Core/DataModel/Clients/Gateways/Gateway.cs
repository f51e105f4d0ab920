/*
 * Extends the client record with gateway details for XML and follows the same pattern: raw strings
 * hold the wire values, and XmlIgnore wrappers convert the MAC address, firmware version and last
 * reset date on each access. Beacon and IsOnline are kept out of XML entirely. The features array
 * maps three element names to three item types. Name and ToString build display text from the
 * vendor fields.
 */
using System;
using System.Xml.Serialization;
using System.Net.NetworkInformation;
using Valnelix.Rest.Core.DataModel.DirectObjects.Licenses;
using Valnelix.Rest.Core.DataModel.DirectObjects.Beacons;
using Valnelix.Rest.Core.DataModel.DirectObjects.Projects;
using Valnelix.Rest.Core.DataModel.System;
using Valnelix.Rest.Core.DataModel.Features;
using Valnelix.Rest.Core.Helpers;

namespace Valnelix.Rest.Core.DataModel.Clients.Gateways
{
	[Serializable]
	[XmlRoot("gateway")]
	[XmlType("gateway")]
	public class Gateway : Client
	{

		[XmlIgnore]
		public PhysicalAddress MacAddress
		{
			// Colons, hyphens and spaces are stripped and letters uppercased before parsing, so
			// "aa:bb:cc:dd:ee:ff" becomes "AABBCCDDEEFF"; empty text yields PhysicalAddress.None.
			get { return String.IsNullOrEmpty(_MacAddress) ? PhysicalAddress.None : PhysicalAddress.Parse(_MacAddress.Replace(":", "").Replace("-", "").Replace(" ", "").ToUpper()); }
			set { _MacAddress = value == PhysicalAddress.None ? null : value.ToString(); }
		}

		[XmlElement("name")]
		public String _name { get; set; }

		[XmlElement("description")]
		public String Description { get; set; }

		[XmlElement("enabled")]
		public Boolean _enabled { get; set; }

		[XmlElement("firmware_locked")]
		public Boolean _firmware_locked { get; set; }

		[XmlElement("prevent_default_update")]
		public Boolean _prevent_default_update { get; set; }

		[XmlElement("lan_ip")]
		public String LanIp { get; set; }

		[XmlElement("wifi_ip")]
		public String WifiIp { get; set; }

		[XmlElement("timezone")]
		public String Timezone { get; set; }

		[XmlElement("vendor_name")]
		public String VendorName { get; set; }

		[XmlElement("vendor_model")]
		public String VendorModel { get; set; }

		[XmlElement("hardware_version")]
		public String HardwareVersion { get; set; }

		[XmlIgnore]
		public Version FirmwareVersion
		{
			// The Version constructor throws if the helper's result is not a valid version string,
			// so malformed firmware_version text fails only when this property is read.
			get { return String.IsNullOrEmpty(_FirmwareVersion) ? null : new Version(ConversionHelper.ExtractVersionNumber(_FirmwareVersion)); }
			set
			{
				if (value == null)
				{
					_FirmwareVersion = null;
					return;
				}
				// Build is negative when only major and minor were given: Version(2, 1) is stored
				// as "2.1", while Version(2, 1, 5, 7) is stored as "2.1.5", dropping the revision.
				_FirmwareVersion = value.Build < 0 ? value.ToString(2) : value.ToString(3);
			}
		}

		[XmlElement("project", Type = typeof(Project))]
		public Project Project { get; set; }

		[XmlElement("license")]
		public License License { get; set; }

		[XmlElement("short_id")]
		public String ShortId { get; set; }

		[XmlElement("modified_date")]
		public String _ModifiedDate { get; set; }


		[XmlIgnore]
		public virtual Beacon Beacon { get; set; }

		[XmlIgnore]
		public virtual Boolean IsOnline { get; set; }

		#region Serialization Properties, DO NOT USE IN CODE

		[XmlElement("firmware_version")]
		public String _FirmwareVersion { get; set; }

		[XmlElement("mac_address")]
		public String _MacAddress { get; set; }

		[XmlElement("last_reset_date")]
		public String _LastResetDate { get; set; }

		[XmlIgnore]
		public DateTime? LastResetDate 
		{
			get 
			{ 
				return String.IsNullOrEmpty(_LastResetDate) ? (DateTime?)null : DateTime.Parse(_LastResetDate);
			}
			set
			{
				if (!value.HasValue) 
				{
					_LastResetDate = null;
					return;
				}
				// The "o" pattern produces the same ISO 8601 text in any culture, matching the
				// date wrappers in Client.
				_LastResetDate = value.Value.ToString("o");
			}
		}

		#endregion


		/// <summary>
		/// The serializer names each item element by the item's runtime type and picks the type
		/// from the element name on read; the order of these attributes does not matter.
		/// </summary>
		[XmlArrayItem(ElementName = "gateway_feature", Type = typeof(Feature))]
		[XmlArrayItem(ElementName = "data_subscription", Type = typeof(DataSubscription))]
		[XmlArray("features")]
		[XmlArrayItem(ElementName = "mercury", Type = typeof(Mercury))]
		public GatewayFeatureCollection Features { get; set; }

		[XmlIgnore]
		public String Name { get { return String.Format("{0} {1} {2}", VendorName ?? "", VendorModel ?? "", ShortId ?? ""); } }

		#region Other

		[XmlElement("product")]
		public String _Product { get; set; }

		[XmlElement("hostname")]
		public String _Hostname { get; set; }

		[XmlElement("firmware")]
		public String _Firmware { get; set; }

		[XmlElement("upgrade")]
		public Upgrade Upgrade { get; set; }

		#endregion


		public override string ToString()
		{
			return String.Format("Vendor: {0}, Model: {1}, Mac Address: {2}", VendorName ?? "<unknown>", VendorModel ?? "<unknown>", _MacAddress ?? "<unknown>");
		}
	}
}
