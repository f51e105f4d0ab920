/*
 * One schedule edge: a weekday, a time of day and a value, each stored as raw XML attribute text
 * with typed wrappers over it. Day uses two-letter lowercase names, time uses 24-hour HH:mm, and
 * the value is on, off or an integer that marks standby. Setting a typed property rewrites the raw
 * string that the serializer writes.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Rules.ScheduleRules
{
    [Serializable]
    [XmlType("edge")]
    [XmlRoot("edge")]
    public class Edge
    {
        #region Properties

        [XmlAttribute("day")]
        public string _Day { get; set; }
        /// <summary>
        /// The invariant culture gives English shortest day names, so the setter writes the same
        /// two-letter codes that the getter reads.
        /// </summary>
        [XmlIgnore] private DateTimeFormatInfo dtfi = DateTimeFormatInfo.InvariantInfo;

        [XmlIgnore]
        public DayOfWeek? Day
        {
            get
            {
                if (string.IsNullOrEmpty(_Day)) return null;
                // Lowercasing makes the match case-insensitive; any unrecognised code, such as a
                // full day name, reads as null.
                switch (_Day.ToLower())
                {
                    case "su":
                        return DayOfWeek.Sunday;
                    case "mo":
                        return DayOfWeek.Monday;
                    case "tu":
                        return DayOfWeek.Tuesday;
                    case "we":
                        return DayOfWeek.Wednesday;
                    case "th":
                        return DayOfWeek.Thursday;
                    case "fr":
                        return DayOfWeek.Friday;
                    case "sa":
                        return DayOfWeek.Saturday;
                    default:
                        return null;
                }
            }
            set
            {
                if (value == null || !value.HasValue)
                {
                    _Day = null;
                    return;
                }
                // For example, DayOfWeek.Tuesday gives "Tu" from the invariant names, lowercased
                // to "tu".
                _Day = dtfi.GetShortestDayName(value.Value).ToLower();
            }
        }

        [XmlAttribute("time")]
        public string _Time { get; set; }

        [XmlIgnore]
        public DateTime? Time
        {
            // Only the time of day is stored, so parsing gives today's date with that time; text
            // not exactly in HH:mm throws FormatException.
            get { return string.IsNullOrEmpty(_Time) ? (DateTime?)null :DateTime.ParseExact(_Time, "HH:mm", CultureInfo.InvariantCulture); }
            set
            {
                if (value == null || !value.HasValue)
                {
                    _Time = null;
                    return;
                }
                // The date part of the assigned value is dropped, e.g. any 7:05 PM becomes
                // "19:05".
                _Time = value.Value.ToString("HH:mm", CultureInfo.InvariantCulture);
            }
        }

        [XmlAttribute("value")]
        public string Value { get; set; }

        [XmlIgnore]
        public EdgeType Type
        {
            get
            {
                int d;
                // Any integer text, e.g. "21", counts as standby, and this check runs before the
                // on and off strings.
                if (int.TryParse(Value, out d))
                    return EdgeType.Standby;
                // Matching is case-sensitive, so "On" falls through to NotSet.
                if (Value == "on")
                    return EdgeType.On;
                if (Value == "off")
                    return EdgeType.Off;
                return EdgeType.NotSet;
            }
            set
            {
                switch (value)
                {
                    case EdgeType.On:
                        Value = "on";
                        break;
                    case EdgeType.Off:
                        Value = "off";
                        break;
                    case EdgeType.NotSet:
                        Value = null;
                        break;
                    // Setting Standby leaves Value unchanged; an edge reads as Standby only once
                    // Value holds an integer.
                    case EdgeType.Standby:
                        break;
                    default:
                        break;
                }
            }
        }

        #endregion

        #region Overrides

        public override string ToString()
        {
            // Time is shown as HH:mm; a null Day or Time prints as empty text.
            return string.Format("Edge {{ Type: {0}, Day: {1}, Time: {2:HH:mm}, Value: {3} }}", Type, Day, Time,Value);
        }

        #endregion
    }
}
