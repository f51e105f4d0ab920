/*
 * Holds one log entry for XML serialization: an id, a unit, a type and a Period holding
 * measurements. The two dates travel as raw strings in the underscore-prefixed elements. The
 * XmlIgnore'd DateTime? properties parse those strings on read and write them back in round-trip
 * form, so the strings are the only stored state. LatestValue reads the first measurement of the
 * period.
 */
using System;
using System.Xml.Serialization;
using Valnelix.Rest.Core.DataModel.DirectObjects.Logs.Periods;

namespace Valnelix.Rest.Core.DataModel.Logs
{
    [Serializable, XmlRoot("log"), XmlType("log")]
    public class Log
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlElement("unit")]
        public LogUnit Unit { get; set; }

        [XmlElement("type")]
        public LogType Type { get; set; }

        [XmlElement("period")]
        public Period Period { get; set; }

        [XmlElement("last_consecutive_log_date")]
        public string _LastConsecutiveLogDate { get; set; }

        [XmlElement("updated_date")]
        public string _UpdatedDate { get; set; }

        [XmlIgnore]
        public string LatestValue
        {
            get
            {
                if (Period != null && Period.Measurements != null && Period.Measurements.Count > 0)
                {
                    // Index 0 is taken as the latest value; nothing here sorts the list.
                    return Period.Measurements[0].Value;
                }

                return null;
            }
        }

        [XmlIgnore]
        public DateTime? LastConsecutiveLogDate
        {
            get
            {
                if (!string.IsNullOrEmpty(_LastConsecutiveLogDate))
                {
                    // DateTime.Parse uses the current culture and throws FormatException on text
                    // it cannot read; a null or empty string yields null instead.
                    return DateTime.Parse(_LastConsecutiveLogDate);
                }

                return null;
            }
            set
            {
                if (value == null)
                {
                    _LastConsecutiveLogDate = null;
                }
                else
                {
                    // Written in the invariant round-trip format.
                    _LastConsecutiveLogDate = value.Value.ToString("o");
                }
            }
        }

        [XmlIgnore]
        public DateTime? UpdatedDate
        {
            get
            {
                if (!string.IsNullOrEmpty(_UpdatedDate))
                {
                    return DateTime.Parse(_UpdatedDate);
                }

                return null;
            }
            set
            {
                if (value == null)
                {
                    _UpdatedDate = null;
                }
                else
                {
                    _UpdatedDate = value.Value.ToString("o");
                }
            }
        }
    }
}
