/*
 * One logged period: start date, end date and interval held as raw XML attribute strings, plus its
 * measurements. Typed DateTime? properties wrap the raw date strings, so callers can set the typed
 * ones while the serializer sees only the strings.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;
using Valnelix.Rest.Core.DataModel.Logs.Measurements;

namespace Valnelix.Rest.Core.DataModel.DirectObjects.Logs.Periods
{
    [Serializable]
    [XmlRoot("period")]
    [XmlType("period")]
    public class Period
    {
        /// <summary>
        /// Raw attribute text that StartDate parses and writes; a null or empty value reads as
        /// null.
        /// </summary>
        [XmlAttribute("start_date")]
        public string _StartDate { get; set; }

        [XmlAttribute("end_date")]
        public string _EndDate { get; set; }

        [XmlAttribute("interval")]
        public string Interval { get; set; }

        [XmlElement("measurement")]
        public MeasurementCollection Measurements { get; set; }

        /// <summary>
        /// Written in the invariant round-trip format and parsed with the current culture.
        /// </summary>
        [XmlIgnore]
        public DateTime? StartDate
        {
            // Only null or empty text reads as null; any other text that is not a date throws
            // FormatException.
            get { return string.IsNullOrEmpty(_StartDate) ? (DateTime?)null : DateTime.Parse(_StartDate); }
            set
            {
                // Both tests check the same thing; the attribute string becomes null and is then
                // left out when serialized.
                if (value == null || !value.HasValue)
                {
                    _StartDate = null;
                    return;
                }
                // The value is written in the invariant round-trip format.
                _StartDate = value.Value.ToString("o", CultureInfo.InvariantCulture);
            }
        }

        [XmlIgnore]
        public DateTime? EndDate
        {
            // Mirrors StartDate for the end_date attribute, with the same parsing and the same
            // invariant round-trip write.
            get { return string.IsNullOrEmpty(_EndDate) ? (DateTime?)null : DateTime.Parse(_EndDate); }
            set
            {
                if (value == null || !value.HasValue)
                {
                    _EndDate = null;
                    return;
                }
                _EndDate = value.Value.ToString("o", CultureInfo.InvariantCulture);
            }
        }
    }

}
