using System;
using System.Xml;
using System.Xml.Serialization;
using Valnelix.Rest.Core.Helpers;

namespace Valnelix.Rest.Core.DataModel.System.Status
{
    /// <summary>
    /// One timestamped raw data entry in the system status; the date is kept as the text the
    /// service sent.
    /// </summary>
    [Serializable]
    [XmlRoot("rawdata")]
    [XmlType("rawdata")]
    public class RawData
    {
        /// <summary>
        /// Gets or sets the date.
        /// </summary>
        [XmlElement("date")]
        public string _Date { get; set; }

        /// <summary>
        /// Gets or sets the date.
        /// </summary>
        [XmlIgnore]
        public DateTime? Date
        {
            // Unlike the other date fields, this one is parsed as an RFC 1123 string through
            // ConversionHelper.
            get { return (!String.IsNullOrEmpty(this._Date)) ? ConversionHelper.Rfc1123ToDateTime(this._Date) : (DateTime?)null; }
            set
            {
                // Null clears the element, but a value is stored with ToString(), which is not RFC
                // 1123 text, so reading it back depends on what the helper accepts.
                if(!value.HasValue) this._Date = null;
                else this._Date = value.ToString();
            }
        }

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        [XmlElement("data")]
        public string Data { get; set; }
    }
}
