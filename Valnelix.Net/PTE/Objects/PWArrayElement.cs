/*
 * Represents one PWArray entry, addressed either by a non-negative integer index or by a text key,
 * along with its value and its owning array. The IndexKey setter and the static ToIndex normalize
 * raw input in the same way. Script values are unwrapped, numbers are rounded to an index, and
 * everything else becomes text. LowerKey enables case-insensitive matching.
 */
#region Using directives

using System;

using Valnelix.Net.PTE.Parser;

#endregion

namespace Valnelix.Net.PTE.Objects {
	public class PWArrayElement : IEquatable<PWArrayElement>, IComparable {
		public int Index;
		public string Key;
		public string LowerKey;
		public IPWValue Value;
		public PWArray Owner;
		
		/// <summary>
		/// Non-element arguments sort as -1. Indexes are compared only when neither side has a key;
		/// otherwise the keys are compared, with a null key sorting first. Ties fall back to the
		/// values.
		/// </summary>
		public int CompareTo(object y) {
			var other = y as PWArrayElement;
			if (other == null) return -1;
			int comp = (Key == null && other.Key == null) ? Index.CompareTo(other.Index) : string.Compare(Key, other.Key);
			if (comp != 0) return comp;
			return Value.CompareTo(other.Value);
		}

		// Construction
		
		public PWArrayElement(PWArray owner, int index, string key, IPWValue value) {
			Owner = owner;
			Index = index;
			Key = key;
			// The key must not be null here, and it is stored without normalization.
			LowerKey = Key.ToLower();
			Value = value;
		}

		public PWArrayElement(PWArray owner, object indexkey, IPWValue value) {
			Owner = owner;
			IndexKey = indexkey;
			Value = value;
		}

		// Functionality

		public static object ToIndex(object value) {
			// Text is lowercased and non-negative numbers are rounded. Negative numbers become
			// text: 2.6 gives 3, -2 gives "-2", and null gives -1.
			if (value is IPWValue) value = ((IPWValue)value).Value;
			if (value is string)
				return (value as string).ToLower();
			int index = value is double ? (int)Math.Round((double)value) : value is int ? (int)value : -1;
			string key = (index < 0 && value != null) ? value.ToString() : null;
			return key != null ? (object)key : index;
		}

		public object IndexKey {
			get {
				return (Key != null) ? (object)Key : Index;
			}
			set {
				if (value is IPWValue) value = ((IPWValue)value).Value;
				// Strings get Index -1 in either branch, so every string is stored as a key.
				if (value is string && (value as string).Length > 0 && !char.IsDigit(((string)value)[0]) && ((string)value)[0] != '.') {
					Index = value is double ? (int)Math.Round((double)value) : value is int ? (int)value : -1;
				}
				else if (value is double || value is int){
					Index = value is double ? (int)Math.Round((double)value) : (int)value;
				}
				else Index = -1;
				if (Index < 0 && value != null) {
					Key = value.ToString();
					LowerKey = Key.ToLower();
				}
				else Key = LowerKey = null;
			}
		}

		/// <summary>
		/// An int matches only by index. Anything else is matched case-insensitively against the
		/// key and never matches an unkeyed element.
		/// </summary>
		public bool CompareIndex(object indexkey) {
			if (indexkey is int) {
				return Index == (int)indexkey;
			}
			return Key != null && LowerKey == (indexkey.ToString().ToLower());
		}


		/// <summary>
		/// Precedence follows the argument's key, then its value, then its index; GetHashCode
		/// follows the same order.
		/// </summary>
		public bool Equals(PWArrayElement elmt) {
			if (elmt.Key != null) return LowerKey == elmt.LowerKey;
			if (elmt.Value != null) return Value == elmt.Value;
			return Index == elmt.Index;
		}
		public override int GetHashCode() {
			return LowerKey != null ? LowerKey.GetHashCode() : Value != null ? Value.GetHashCode() : Index;
		}
	}
}
