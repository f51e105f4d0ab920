/*
 * Supplies regular expressions for meter text. They cover an identification line, telegram data
 * lines with OBIS codes, extended timestamped records, the closing checksum line, bare timestamps,
 * OBIS codes and feature keys. Each property builds and compiles a new Regex on every read, so
 * callers that match repeatedly should keep the returned instance. All of them use Multiline, so ^
 * anchors at each line start within a multi-line telegram.
 */
using System.Text.RegularExpressions;

namespace Valnelix.Rest.Core.Helpers
{
    public static class RegexHelper
    {
        #region Ports.ini

        /// <summary>
        /// Meter regex
        /// </summary>
        public static Regex Meter
        {
            get
            {
                // Matches a slash, three identifier characters, one baud digit, optional
                // backslashes or whitespace, another digit, then the model to line end. For
                // example, /ABC5\2Model-X gives Manufacturer ABC, Baudrate 5 and Model Model-X.
                return new Regex(
                   @"^\/(?<Manufacturer>[A-Za-z0-9\-]{3})(?<Baudrate>[0-9]{1})(\\|\s){0,}([0-9]{1})(?<Model>[A-Za-z0-9\-\s]{0,})$",
                   RegexOptions.IgnoreCase
                   | RegexOptions.Multiline
                   | RegexOptions.Compiled
                   );
            }
        }

        #endregion

        #region Meters

        /// <summary>
        /// Regex for a telegramline
        /// </summary>
        public static Regex TelegramLine
        {
            get
            {
                // Captures the A-B:C.D.E code, with dots or colons before D and E. Value runs
                // greedily from the first parenthesis to the last one on the line. For example,
                // 1-0:1.8.1(001234.567*kWh) gives ObisCode 1-0:1.8.1 and Value (001234.567*kWh).
                return new Regex(
                   @"^(?<ObisCode>(?<ValueGroupA>\d+)\-(?<ValueGroupB>\d+)\:(?<ValueGroupC>\d+)[\.|\:](?<ValueGroupD>\d+)[\.|\:](?<ValueGroupE>\d+))(?<Value>\(.*\))",
                   RegexOptions.IgnoreCase
                   | RegexOptions.Multiline
                   | RegexOptions.Compiled
                   );
            }
        }

        /// <summary>
        /// Extended meter regex
        /// </summary>
        public static Regex ExtMeter1
        {
            get
            {
                // Expects seven parenthesized fields in order: a 12-digit timestamp with an
                // optional letter S to W, three numbers, an OBIS code, a unit of m3, W, kW, Wh or
                // kWh, and a value of letters, digits and dots.
                return new Regex(
                   @"^\((?<TimeStamp>[0-9]{12}[S-W]{0,1})\)\((?<Num1>\d+)\)\((?<Interval>\d+)\)\((?<Num2>\d+)\)\((?<ObisCode>\d+\-\d+\:\d+[\.|\:]\d+[\.|\:]\d+)\)\((?<Unit>m3|W|kW|Wh|kWh)\)\((?<Value>[A-Za-z0-9\.]{0,})\)",
                   RegexOptions.IgnoreCase
                   | RegexOptions.Multiline
                   | RegexOptions.Compiled
                   );
            }
        }

        /// <summary>
        /// Regex for the end of a telegram.
        /// </summary>
        public static Regex TelegramEnd
        {
            get
            {
                // CheckSum holds whatever follows the exclamation mark on that line, so a lone !
                // also matches, with an empty checksum.
                return new Regex(
                   @"^\!(?<CheckSum>.*)?",
                   RegexOptions.IgnoreCase
                   | RegexOptions.Multiline
                   | RegexOptions.Compiled
                   );
            }
        }

        /// <summary>
        /// Regex for a timestamp.
        /// </summary>
        public static Regex Timestamp
        {
            get
            {
                // Each digit is only range-checked, so month text up to 19 and day text up to 39
                // match.
                return new Regex(
                   @"^[0-9]{2}[0-1][0-9][0-3][0-9][0-5][0-9][0-5][0-9][0-5][0-9][W|S]{0,1}",
                   RegexOptions.IgnoreCase
                   | RegexOptions.Multiline
                   | RegexOptions.Compiled
                   );
            }
        }

        /// <summary>
        /// Regex for an obiscode
        /// </summary>
        public static Regex ObisCode
        {
            get
            {
                // Uses the same value groups as TelegramLine but needs no value, so 0-0:96.1.1
                // matches alone or followed by any text.
                return new Regex(
                   @"^(?<ValueGroupA>\d+)\-(?<ValueGroupB>\d+)\:(?<ValueGroupC>\d+)[\.|\:](?<ValueGroupD>\d+)[\.|\:](?<ValueGroupE>\d+)(.*)",
                   RegexOptions.IgnoreCase
                   | RegexOptions.Multiline
                   | RegexOptions.Compiled
                   );
            }
        }

        /// <summary>
        /// Regex for a featurekey
        /// </summary>
        public static Regex FeatureKey
        {
            get
            {
                // Matches three groups of five letters or digits joined by dashes. It is anchored
                // only at the start, so longer text still matches, and IgnoreCase lets lowercase
                // letters pass.
                return new Regex(
                   @"^[0-9A-Z]{5}(-[0-9A-Z]{5}){2}",
                   RegexOptions.IgnoreCase
                   | RegexOptions.Multiline
                   | RegexOptions.Compiled
                   );
            }
        }

        #endregion
    }
}
