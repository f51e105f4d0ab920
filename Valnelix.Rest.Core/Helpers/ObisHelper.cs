/*
 * Interprets values from smart-meter telegram lines keyed by OBIS codes. Description maps a code
 * in dotted four-group form, every key ending in 255, to a readable label. ParseValue takes a raw
 * value and picks its result by shape: an extended-meter match, several parenthesised parts, or a
 * single value whose code selects date or ASCII decoding. Pattern matching is delegated to
 * RegexHelper and conversions to ConversionHelper, and the two members share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Valnelix.Rest.Core.DataModel.DirectObjects.Telegrams;

namespace Valnelix.Rest.Core.Helpers
{
    /// <summary>
    /// Reads smart-meter OBIS codes and values.
    /// </summary>
    public static class ObisHelper
    {
        /// <summary>
        /// A new dictionary is built on every access, so callers should cache it instead of reading
        /// it in loops.
        /// </summary>
        public static Dictionary<string, string> Description
        {
            // The getter allocates the whole table on each call, so changes made to a returned
            // dictionary are lost on the next read.
            get
            {
                return new Dictionary<string, string>()
                {
                    { "0.2.8.255", "Version information" },
                    { "1.0.0.255", "Date-time stamp" },
                    { "1.7.0.255", "Actual electricity power delivered (+P) in 1 Watt resolution" },
                    { "1.8.1.255", "Delivered to client (Tariff 1) in 0,001 KWh" },
                    { "1.8.2.255", "Delivered to client (Tariff 2) in 0,001 KWh" },
                    { "2.7.0.255", "Actual electricity power received (-P) in 1 Watt resolution" },
                    { "2.8.1.255", "Delivered by client (Tariff 1) in 0,001 KWh" },
                    { "2.8.2.255", "Delivered by client (Tariff 2) in 0,001 KWh" },
                    { "17.0.0.255", "The actual treshold Electricity in kW" },

                    { "24.1.0.255", "Device-Type" },
                    { "24.2.1.255", "Last hourly value" },
                    { "24.3.0.255", "?" },
                    { "24.4.0.255", "Valve position (on/off/released)" },
                    
                    { "32.32.0.255", "Number of voltage sags in phase L1" },
                    { "32.36.0.255", "Number of voltage swells in phase L1" },

                    { "52.32.0.255", "Number of voltage sags in phase L2" },
                    { "52.36.0.255", "Number of voltage swells in phase L2" },

                    { "72.32.0.255", "Number of voltage sags in phase L3" },
                    { "72.36.0.255", "Number of voltage swells in phase L3" },
                    
                    { "96.1.0.255", "Device ID 1 (manufacturing number)" },
                    { "96.1.1.255", "Device ID 2 (manufacturing number)" },
                    { "96.1.2.255", "Device ID 3 (manufacturing number)" },
                    { "96.1.3.255", "Device ID 4 (manufacturing number)" },
                    { "96.1.4.255", "Device ID 5 (manufacturing number)" },
                    { "96.1.5.255", "Device ID 6 (manufacturing number)" },
                    { "96.1.6.255", "Device ID 7 (manufacturing number)" },
                    { "96.1.7.255", "Device ID 8 (manufacturing number)" },
                    { "96.1.8.255", "Device ID 9 (manufacturing number)" },
                    { "96.1.9.255", "Device ID 10 (manufacturing number)" },

                    { "96.3.10.255", "Switch position (in/out/enabled)" },

                    { "96.7.9.255", "Number of long power failures in any phase" },
                    { "96.7.21.255", "Number of power failures in any phase" },

                    { "96.13.0.255", "Text message" },
                    { "96.13.1.255", "Text message codes" },

                    { "96.14.0.255", "Tariff indicator" },
                };
            }
        }

        /// <summary>
        /// Returns null, a Line, a DateTime, a decoded string, an object[] or the raw string,
        /// depending on the value's shape and the code.
        /// </summary>
        public static object ParseValue(string code, string value)
        {
            // Null and empty input both return null before any pattern is tried.
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            //Isolate individual values using a regular expression
            if (RegexHelper.ExtMeter1.IsMatch(value))
            {
                // Tested before the ")(" split, so a value that ExtMeter1 matches never reaches
                // the multi-part branch.
                Match m = RegexHelper.ExtMeter1.Match(value);
                // Value and unit are joined with "*", e.g. a value group "00123.456" and a unit
                // group "m3" give "00123.456*m3".
                return new Line(m.Groups["ObisCode"].Value, string.Format("{0}*{1}", m.Groups["Value"].Value, m.Groups["Unit"].Value));
            }
            // With several parenthesised values, an OBIS-code part wins and a Line is returned.
            // Otherwise timestamps become dates, and the slots of OBIS parts stay null.
            if (value.Contains(")("))
            {
                // Trim removes every leading and trailing parenthesis, so "(a)(b)" becomes "a)(b"
                // and then splits into "a" and "b".
                value = value.Trim(new char[] { '(', ')' });
                string[] values = value.Split(new string[] { ")(" }, StringSplitOptions.None);
                if (values == null || values.Length <= 0)
                {
                    return null;
                }
                //Add them to an object array
                object[] result = new object[values.Length];
                // Each OBIS-code part overwrites this, so only the last one found is returned.
                Line telLine = null;
                // Index i keeps each result slot aligned with the part's position in the value.
                for (int i = 0; i < values.Length; i++)
                {
                    //Parse individual values
                    if (RegexHelper.ObisCode.IsMatch(values[i]))
                    {
                        Match m = RegexHelper.ObisCode.Match(values[i]);
                        telLine = new Line(m.Groups["ValueGroupA"].Value, m.Groups["ValueGroupB"].Value, m.Groups["ValueGroupC"].Value, m.Groups["ValueGroupD"].Value, m.Groups["ValueGroupE"].Value);
                        // Skipping leaves this slot null.
                        continue;
                    }
                    if (RegexHelper.Timestamp.IsMatch(values[i]))
                    {
                        result[i] = ConversionHelper.TimestampToDate(values[i]);
                        continue;
                    }
                    // Parts matching neither pattern stay as raw strings.
                    result[i] = values[i];
                }
                if (telLine != null)
                {
                    // Any OBIS-code part causes the filled result array to be dropped.
                    return telLine;
                }
                return result;
            }
            value = value.Trim(new char[] { '(', ')' });
            // Single value: the date-time code goes through TimestampToDate whatever the value's
            // shape.
            if (code == "1.0.0.255")
            {
                return ConversionHelper.TimestampToDate(value);
            }
            // These codes carry hex-encoded ASCII. An odd hex length makes StringToByteArray
            // return null, and GetString then throws.
            if (code == "96.1.0.255" || code == "96.1.1.255" || code == "96.13.0.255" || code == "96.13.1.255")
            {
                // Each hex pair becomes one ASCII byte, e.g. "4142" gives "AB".
                return Encoding.ASCII.GetString(ConversionHelper.StringToByteArray(value));
            }
            // Any other code returns the value with its surrounding parentheses removed and
            // nothing else changed.
            return value;
        }
    }
}
