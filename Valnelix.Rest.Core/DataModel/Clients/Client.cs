/*
 * Carries a client record for XML serialization, keeping each date as raw text in an
 * underscore-named string property with a nullable DateTime wrapper, marked XmlIgnore, layered
 * over it. Each wrapper parses on every read and formats on every write, so the string stays the
 * only stored value. Null or empty text reads as null, and assigning null clears the text.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;
using Valnelix.Rest.Core.DataModel.Clients.Gateways;

namespace Valnelix.Rest.Core.DataModel.Clients
{
	[Serializable]
	[XmlRoot("client")]
	[XmlType("client")]
	public class Client
	{
		[XmlAttribute("id")]
		public String Id { get; set; }

		[XmlElement("created_date")]
		public String _CreatedDate { get; set; }

		[XmlElement("deleted_date")]
		public String _DeletedDate { get; set; }

		[XmlElement("blocked")]
		public Boolean Blocked { get; set; }

		[XmlElement("last_login")]
		public String _LastLogin { get; set; }

		[XmlIgnore]
		public DateTime? CreatedDate 
		{
			get 
			{ 
				// DateTime.Parse uses the current culture and throws FormatException on text it
				// cannot parse, so a bad created_date surfaces only when this property is read.
				return String.IsNullOrEmpty(_CreatedDate) ? (DateTime?)null : DateTime.Parse(_CreatedDate);
			}
			set
			{
				if (!value.HasValue)
				{
					_CreatedDate = null;
					return;
				}
				// Round-trip ISO 8601 text, independent of the current culture.
				_CreatedDate = value.Value.ToString("o", CultureInfo.InvariantCulture);
			}
		}
		[XmlIgnore]
		public DateTime? DeletedDate 
		{
			get 
			{ 
				return String.IsNullOrEmpty(_DeletedDate) ? (DateTime?)null : DateTime.Parse(_DeletedDate);
			}
			set
			{
				if (!value.HasValue)
				{
					_DeletedDate = null;
					return;
				}
				_DeletedDate = value.Value.ToString("o", CultureInfo.InvariantCulture);
			}
		}
		[XmlIgnore]
		public DateTime? LastLogin 
		{
			get 
			{ 
				return String.IsNullOrEmpty(_LastLogin) ? (DateTime?)null : DateTime.Parse(_LastLogin);
			}
			set
			{
				if (!value.HasValue)
				{
					_LastLogin = null;
					return;
				}
				_LastLogin = value.Value.ToString("o", CultureInfo.InvariantCulture);
			}
		}
	}
}
