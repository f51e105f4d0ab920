/*
 * Wraps a double as the script's Float type. The static ToFloat turns any script value or raw
 * object into a double, yielding NaN when no number can be read. The constructors, comparisons,
 * ToInt and Operate all build on it, and several of them map NaN to 0. Operate overwrites this
 * instance's value for arithmetic and bitwise operators and returns the same object. Member
 * exposes round and string.
 */
#region Using directives

using System;
using System.Globalization;

using Valnelix.Net.PTE.Parser;

#endregion

namespace Valnelix.Net.PTE.Objects {
	public class PWFloat : PWObject {
		// Module interface

		public static void Init() { }

		public static double ToFloat(object val) {
			// Null and undefined give NaN. Other non-numeric, non-date values are parsed from
			// their text using the invariant culture and NumberStyles.Any, so "1,000.5" gives
			// 1000.5 and unparsable text gives NaN.
			if (val is PWNull || val is PWUndefined) return double.NaN;

			if (val is IPWValue) val = ((IPWValue)val).Value;
			if (val is double) return (double)val;
			if (val is float) return (float)val;
			if (val is PWDateTime) return ((PWDateTime)val).TotalSeconds;

			double res;
			if (double.TryParse(val.ToString(), NumberStyles.Any, NFI, out res)) return res;
			return double.NaN;
		}

		public static int ToInt(IPWValue val) {
			double d = ToFloat(val);
			// NaN becomes 0, and midpoints round away from zero: 2.5 gives 3 and -2.5 gives -3.
			return double.IsNaN(d) ? 0 : (int)Math.Round(d, MidpointRounding.AwayFromZero);
		}

		// Construction, cloning

		public PWFloat(double dbl) { _value = dbl; }
		public PWFloat(int i) { _value = (double)i; }
		public PWFloat(long l) { _value = (double)l; }
		public PWFloat(string s) {
			double val;
			if (!double.TryParse(s, NumberStyles.Any, NFI, out val)) {
				throw new PteException("Number format error: '{0}'", s);
			}
			_value = val;
		}
		public PWFloat(PWFloat flt) { _value = flt != null ? (double)flt._value : 0d; }
		public PWFloat(IPWValue var) {
			_value = ToFloat(var);
			// Unconvertible values start at 0 rather than NaN.
			if (double.IsNaN((double)_value)) _value = 0d;
		}

		public override int CompareTo(object y) {
			var other = y as PWFloat;
			if (other == null) return -1;
			return Float.CompareTo(other.Float);
		}

		public override bool Equals(IPWValue val2) {
			// Any exception during conversion counts as not equal.
			try {
				return Float == ToFloat(val2);
			}
			catch {
				return false;
			}
		}

		public override string ToString() {
			return Float.ToString(NFI);
		}

		public override string ToString(string format) {
			var f = format.Length > 0 ? format[0] : ' ';
			// Hex formats accept only integers, so the rounded Int is formatted instead: 255.4
			// with "X4" gives "00FF".
			if (f == 'x' || f == 'X') {
				return Int.ToString(format);
			}
			return Float.ToString(format);
		}

		public override IPWValue Clone() { return new PWFloat(Float); }

		public double Float { get { return (double)_value; } }
		public int Int { get { return (int)Math.Round((double)_value, MidpointRounding.AwayFromZero); } }

		public override object Operate(PteExpression exp, string oper, IPWValue obj2) {
			// Without an operand, only ++ and -- apply, and they change this value in place; every
			// other operator gives null.
			if (obj2 == null || obj2 is PWUndefined) {
				switch (oper) {
					case "++"	: _value = Float + 1; return this;
					case "--"	: _value = Float - 1; return this;
				}
				return null;
			}
			if (oper == "=>") {
				// The pair's index comes from this number through the IndexKey setter, so 2.6
				// becomes index 3.
				return new PWArrayElement(null, _value, obj2);
			}
			double val = ToFloat(obj2);
			// Equality uses the raw converted value, so an unconvertible operand never compares
			// equal. Ordering and arithmetic treat that operand as 0.
			double flt = double.IsNaN(val) ? 0 : val;
			switch (oper) {
				case "=="	: return Float == val;
				case "!="	: return Float != val;
				case ">"	: return Float > flt;
				case ">="	: return Float >= flt;
				case "<"	: return Float < flt;
				case "<="	: return Float <= flt;

				case "+"	:
				// Both the plain and compound forms overwrite this object's value and return it,
				// so the left operand itself changes.
				case "+="	: _value = Float + flt; return this;
				case "-"	:
				case "-="	: _value = Float - flt; return this;
				case "*"	:
				case "*="	: _value = Float * flt; return this;
				case "%"	:
				case "%="	: if (flt == 0) throw new PteException("Devision by zero"); _value = Float % flt; return this;
				case "/"	:
				case "/="	: if (flt == 0) throw new PteException("Devision by zero"); _value = Float / flt; return this;

				case "&"	: 
				// Both operands are first rounded half away from zero to int: 5.5 & 3 becomes 6 &
				// 3, which gives 2.
				case "&="	: _value = (double)((int)Math.Round(Float, MidpointRounding.AwayFromZero) & (int)Math.Round(flt, MidpointRounding.AwayFromZero)); return this; 
				case "|"	:
				case "|="	: _value = (double)((int)Math.Round(Float, MidpointRounding.AwayFromZero) | (int)Math.Round(flt, MidpointRounding.AwayFromZero)); return this; 
				case "^"	:
				case "^="	: _value = (double)((int)Math.Round(Float, MidpointRounding.AwayFromZero) ^ (int)Math.Round(flt, MidpointRounding.AwayFromZero)); return this; 

			}
			return base.Operate(exp, oper, obj2);

		}

		public override object Member(PteExpression expr, string name) {
			string nme = _type.Name + '.' + name;
			double val = (double)Value;
			switch (name) {
				// method
				case "round": {
					PWArray args = expr.ExpectArgs(nme, new[] { typeof (PWFloat) }, 0);
					double flt = val;
					int prec = args.Count > 0 ? (args[0] as PWFloat).Int : 0;
					// Math.Round with a precision rounds midpoints to even, so 2.5 gives 2 here
					// while Int gives 3. A precision outside 0 to 15 makes Math.Round throw.
					return Math.Round(flt, prec);
				}


				// method
				case "string": {
					PWArray args = expr.ExpectArgs(nme, new[] { typeof (PWString) }, 0);
					// Without a format argument, the invariant-culture text is returned.
					if (args.Count <= 0) {
						return ToString();
					}
					return ToString((args[0] as PWString).String);
				}
			}
			// Unknown member names give null.
			return null;
		}

		// Class

		static PWObjectType _type = PWObjectType.RegisterType(typeof(PWFloat), "Float");

		/// <summary>
		/// Invariant formatting keeps '.' as the decimal separator whatever the machine's culture.
		/// </summary>
		public static NumberFormatInfo NFI = CultureInfo.InvariantCulture.NumberFormat;

	}
}
