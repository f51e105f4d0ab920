using System;
using System.Xml;
using System.Xml.Serialization;
using Valnelix.Rest.Core;

#region Usings

#endregion

namespace Valnelix.Rest.Core.DataModel.AuthenticationMethods
{
    /// <summary>
    /// A valnelix authentication method.
    /// </summary>
    [Serializable]
    [XmlRoot("authentication_method")]
    [XmlType("authentication_method")]
    public class AuthenticationMethod
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        [XmlAttribute("id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the date the [AuthenticationMethod] was created.
        /// </summary>
        [XmlElement("created_date")]
        public string _CreatedDate { get; set; }

        /// <summary>
        /// Gets or sets the date the [AuthenticationMethod] was created.
        /// </summary>
        [XmlIgnore]
        public DateTime? CreatedDate {
            // The getter parses the stored text on every read, so an unparsable date string throws
            // here rather than during deserialization.
            get { return (!String.IsNullOrEmpty(this._CreatedDate)) ? DateTime.Parse(this._CreatedDate) : (DateTime?)null; }
            set {
                // Setting null clears the backing element so it is left out of the XML; any other
                // value is stored as text in the XML date-time format.
                if(!value.HasValue) this._CreatedDate = null;
                else this._CreatedDate = XmlConvert.ToString(value.Value, XmlDateTimeSerializationMode.RoundtripKind);
            }
        }

        /// <summary>
        /// Gets or sets the date the [AuthenticationMethod] was deleted.
        /// </summary>
        [XmlElement("deleted_date")]
		public string _DeletedDate { get; set; }

        /// <summary>
        /// Gets or sets the date the [AuthenticationMethod] was deleted.
        /// </summary>
        [XmlIgnore]
        public DateTime? DeletedDate
        {
            // Same pattern as the created date: an empty or missing element reads as null,
            // anything else is parsed on each access.
            get { return (!String.IsNullOrEmpty(this._DeletedDate)) ? DateTime.Parse(this._DeletedDate) : (DateTime?)null; }
            set {
                // Null clears the backing string; a value is written back through its
                // XML date-time string form.
                if(!value.HasValue) this._DeletedDate = null;
                else this._DeletedDate = XmlConvert.ToString(value.Value, XmlDateTimeSerializationMode.RoundtripKind);
            }
        }

        /// <summary>
        /// Gets or sets the valid from.
        /// </summary>
        [XmlElement("valid_from")]
        public DateTime ValidFrom { get; set; }

        /// <summary>
        /// Gets or sets the valid to.
        /// </summary>
        [XmlElement("valid_to")]
        public DateTime ValidTo { get; set; }

        #endregion
    }
}
