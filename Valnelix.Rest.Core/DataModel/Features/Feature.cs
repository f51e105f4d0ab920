/*
 * A base feature record for XML, in which durations and dates travel as strings behind XmlIgnore
 * wrappers that convert on each access. The periods use XmlConvert's xs:duration text. The three
 * date wrappers parse with DateTime.Parse and write the current culture's default DateTime text,
 * so stored dates read back correctly only under a compatible culture. Null or empty text reads as
 * null, and assigning null clears it.
 */
using System;
using System.Xml.Serialization;
using Valnelix.Rest.Core.DataModel.Clients.Gateways;

namespace Valnelix.Rest.Core.DataModel.Features
{
	[Serializable]
	[XmlRoot("feature")]
	[XmlType("feature")]
    public class Feature : DomainObject
    {
		[XmlElement("name")]
		public virtual String Name { get; set; }

		[XmlElement("description")]
		public virtual String Description { get; set; }

		[XmlIgnore]
		public TimeSpan? ValidityPeriod
		{
			get 
			{
				// Text that is not an xs:duration, such as "01:00:00", makes XmlConvert.ToTimeSpan
				// throw FormatException.
				return String.IsNullOrEmpty(_ValidityPeriod) ? (TimeSpan?)null : global::System.Xml.XmlConvert.ToTimeSpan(_ValidityPeriod);
			}
			set
			{
				if (!value.HasValue || !value.HasValue)
				{
					this._ValidityPeriod = null;
					return;
				}
				// A span of one day and two hours is stored as "P1DT2H", which
				// XmlConvert.ToTimeSpan reads back.
				_ValidityPeriod = global::System.Xml.XmlConvert.ToString(value.Value);
			}
		}
		[XmlIgnore]
		public TimeSpan? GracePeriod 
		{
			get 
			{ 
				return String.IsNullOrEmpty(_GracePeriod) ? (TimeSpan?)null : global::System.Xml.XmlConvert.ToTimeSpan(_GracePeriod);
			}
			set
			{
				if (!value.HasValue || !value.HasValue)
				{
					_GracePeriod = null;
					return;
				}
				_GracePeriod = global::System.Xml.XmlConvert.ToString(value.Value);
			}
		}
		[XmlIgnore]
		public DateTime? ActivationdDate 
		{
			get 
			{ 
				return String.IsNullOrEmpty(_ActivationDate) ? (DateTime?)null : DateTime.Parse(_ActivationDate);
			}
			set
			{
				if (!value.HasValue) 
				{
					_ActivationDate = null;
					return;
				}
				// Nullable ToString delegates to DateTime.ToString(), which uses the current
				// culture's general pattern, unlike the "o" text used in Client.
				_ActivationDate = value.ToString();
			}
		}
		[XmlIgnore]
		public DateTime? ValidFrom 
		{
			get 
			{ 
				return String.IsNullOrEmpty(_ValidFrom) ? (DateTime?)null : DateTime.Parse(_ValidFrom);
			}
			set
			{
				if (!value.HasValue)
				{
					_ValidFrom = null;
					return;
				}
				_ValidFrom = value.ToString();
			}
		}
		[XmlIgnore]
		public DateTime? ValidTo 
		{
			get 
			{ 
				return String.IsNullOrEmpty(_ValidTo) ? (DateTime?)null : DateTime.Parse(_ValidTo);
			}
			set
			{
				if (!value.HasValue)
				{
					_ValidTo = null;
					return;
				}
				_ValidTo = value.ToString();
			}
		}


		#region Serialization Properties, DO NOT USE IN CODE

		[XmlElement("validity_period")]
		public String _ValidityPeriod { get; set; }

		[XmlElement("grace_period")]
		public String _GracePeriod { get; set; }

		[XmlElement("activation_date")]
		public String _ActivationDate { get; set; }

		[XmlElement("valid_from")]
		public String _ValidFrom { get; set; }

		[XmlElement("valid_to")]
		public String _ValidTo { get; set; }

		#endregion
    }
}
