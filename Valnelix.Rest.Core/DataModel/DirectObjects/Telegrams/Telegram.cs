using System;
using System.Xml.Serialization;
using Valnelix.Rest.Core.Helpers;

namespace Valnelix.Rest.Core.DataModel.DirectObjects.Telegrams
{
    /// <summary>
    /// One smart meter telegram as the gateway logs it: the log date as an attribute and the raw
    /// telegram text as the element's content.
    /// </summary>
    [Serializable]
    [XmlType("telegram")]
    [XmlRoot("telegram")]
    public class Telegram
    {
        [XmlAttribute("log_date")]
        public string _LogDate { get; set; }

        /// <summary>
        /// Empty or unreadable text gives DateTime.MinValue.
        /// </summary>
        [XmlIgnore]
        public DateTime LogDate
        {
            get
            {
                if (string.IsNullOrEmpty(_LogDate)) return DateTime.MinValue;
                return ConversionHelper.Iso8601ToDateTime(_LogDate) ?? DateTime.MinValue;
            }
        }

        [XmlText]
        public string RawData { get; set; }
    }
}
