/*
 * PWDateTime holds a DateTime as a script value and registers itself under the type name
 * "DateTime". Values come in through the constructors, either directly, as seconds from Epoch, or
 * as text read by ToDateTime. Operate turns the other operand into seconds from Epoch and then
 * compares or does arithmetic on doubles. The + and - operators change this instance in place and
 * return it, so Clone is how a separate copy is made. Member exposes the date parts to scripts.
 */
using System;
using System.Globalization;
using Valnelix.Net.PTE.Parser;
using Valnelix.Util;

namespace Valnelix.Net.PTE.Objects
{
    /// <summary>
    /// Script date and time (local time, as the application keeps it). As a number it counts the
    /// seconds since 1970-01-01 00:00; it prints as "yyyy-MM-dd HH:mm:ss", the form ToDateTime
    /// reads back.
    /// </summary>
    public class PWDateTime : PWObject
    {
        /// <summary>
        /// _type.Name supplies the target type name in the cast error message.
        /// </summary>
        private static PWObjectType _type = PWObjectType.RegisterType(typeof(PWDateTime), "DateTime");

        /// <summary>
        /// The Kind is Unspecified, and TotalSeconds subtracts it from the held date whatever that
        /// date's Kind is, so 1970-01-02 00:00 gives 86400.
        /// </summary>
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1);

        public static void Init()
        {
        }

        public static DateTime ToDateTime(string s)
        {
            DateTime dt;
            // The invariant culture keeps parsing independent of the machine locale, and text that
            // fails to parse throws a PteException that quotes it.
            if (!DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                throw new PteException("Date format error: '{0}'", s);
            return dt;
        }

        public PWDateTime(DateTime dt)
        {
            _value = dt;
        }

        /// <summary>
        /// The cast datetime(x): from a date, a number of seconds or a date text.
        /// </summary>
        public PWDateTime(IPWValue val)
        {
            // The type checks run on val.Base, not on val itself, so a float of 3600 becomes
            // 1970-01-01 01:00.
            IPWValue v = val.Base;
            if (v is PWDateTime)
                _value = v.Value;
            else if (v is PWFloat)
                _value = Epoch.AddSeconds(((PWFloat)v).Float);
            else if (v is PWString)
                _value = ToDateTime(v.ToString());
            else
                throw new PteException("Invalid cast from type '{0}' to type '{1}'", v.Info.TypeName, _type.Name);
        }

        public DateTime DateTime
        {
            get { return (DateTime)_value; }
        }

        public double TotalSeconds
        {
            get { return DateTime.Subtract(Epoch).TotalSeconds; }
        }

        public override string ToString()
        {
            return PWFormat.ISODateTimeString(DateTime);
        }

        public override string ToString(string format)
        {
            return DateTime.ToString(format, CultureInfo.InvariantCulture);
        }

        public override IPWValue Clone()
        {
            return new PWDateTime(DateTime);
        }

        public override bool Equals(IPWValue val2)
        {
            // Only a value whose Base is a date can be equal, while CompareTo returns -1 for any
            // non-date, null included.
            return val2 != null && val2.Base is PWDateTime && ((PWDateTime)val2.Base).DateTime == DateTime;
        }

        public override int CompareTo(object y)
        {
            PWDateTime v = y as PWDateTime;
            return v == null ? -1 : DateTime.CompareTo(v.DateTime);
        }

        /// <summary>
        /// Dates compare with dates or with seconds; adding or subtracting a number moves the date
        /// by that many seconds, and date minus date gives the seconds between them.
        /// </summary>
        public override object Operate(PteExpression exp, string oper, IPWValue obj2)
        {
            if (obj2 == null)
                return null;
            IPWValue other = obj2.Base;
            // If secs is NaN, every comparison is false except != and the arithmetic falls through
            // to base.Operate.
            double secs = other is PWDateTime ? ((PWDateTime)other).TotalSeconds : PWFloat.ToFloat(other);
            switch (oper)
            {
                case "==": return TotalSeconds == secs;
                case "!=": return TotalSeconds != secs;
                case ">": return TotalSeconds > secs;
                case ">=": return TotalSeconds >= secs;
                case "<": return TotalSeconds < secs;
                case "<=": return TotalSeconds <= secs;
                // This instance is changed and returned, so 2020-01-01 00:00 + 90 gives 00:01:30
                // on the same object.
                case "+":
                case "+=":
                    if (double.IsNaN(secs)) break;
                    _value = DateTime.AddSeconds(secs);
                    return this;
                case "-":
                case "-=":
                    // Date minus date returns the gap in seconds as a double and leaves this value
                    // unchanged.
                    if (other is PWDateTime) return TotalSeconds - secs;
                    if (double.IsNaN(secs)) break;
                    _value = DateTime.AddSeconds(-secs);
                    return this;
            }
            return base.Operate(exp, oper, obj2);
        }

        public override object Member(PteExpression expr, string name)
        {
            switch (name)
            {
                case "year": return DateTime.Year;
                case "month": return DateTime.Month;
                case "day": return DateTime.Day;
                case "hour": return DateTime.Hour;
                case "minute": return DateTime.Minute;
                case "second": return DateTime.Second;
                // Sunday is 0.
                case "dayofweek": return (int)DateTime.DayOfWeek;
                // This returns midnight of the same day as a DateTime, and unknown names go to
                // base.Member.
                case "date": return DateTime.Date;
            }
            return base.Member(expr, name);
        }
    }
}
