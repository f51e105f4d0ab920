/*
 * One measurement reading: log date, tariff, direction and unit as XML attributes, with the
 * reading itself as the element's text. The date is kept as raw attribute text and exposed through
 * a typed DateTime? wrapper.
 */
using System;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Logs.Measurements
{
    [Serializable]
    [XmlType("measurement")]
    [XmlRoot("measurement")]
    public class Measurement
    {
        [XmlAttribute("log_date")]
        public string _LogDate { get; set; }

        [XmlAttribute("tariff_indicator")]
        public TariffType TariffIndicator { get; set; }

        [XmlAttribute("directionality")]
        public LogDirection Direction { get; set; }

        [XmlAttribute("unit")]
        public string Unit { get; set; }

        /// <summary>
        /// Kept as unparsed text, so numeric conversion and its culture are left to callers.
        /// </summary>
        [XmlText]
        public string Value { get; set; }

        /// <summary>
        /// Parses with the current culture, writes the round-trip format, and an empty string reads as null.
        /// </summary>
        [XmlIgnore]
        public DateTime? LogDate
        {
            get { return string.IsNullOrEmpty(_LogDate) ? (DateTime?)null : DateTime.Parse(_LogDate); }
            set
            {
                if (value == null || !value.HasValue)
                {
                    _LogDate = null;
                    return;
                }
                // No culture is given here, but the "o" pattern writes the same text in any
                // culture.
                _LogDate = value.Value.ToString("o");
            }
        }
    }
}
