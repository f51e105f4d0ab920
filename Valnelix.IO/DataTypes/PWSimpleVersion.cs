/*
 * Parses and prints "major.minor" in the invariant culture. It orders versions by major first,
 * then minor. Equality, hash code and the operators all depend only on those two numbers.
 */
using System;
using System.Globalization;

namespace Valnelix.IO.DataTypes
{
    /// <summary>
    /// A major.minor version, used for base protocols and command groups. Two instances with the
    /// same numbers are equal, so a version can be used as a dictionary key.
    /// </summary>
    public class PWSimpleVersion : IComparable<PWSimpleVersion>
    {
        public int Major { get; private set; }

        public int Minor { get; private set; }

        public PWSimpleVersion(int pvMajor, int pvMinor)
        {
            Major = pvMajor;
            Minor = pvMinor;
        }

        /// <summary>
        /// Parses "major.minor", for example "2.6".
        /// </summary>
        public PWSimpleVersion(string pvVersion)
        {
            // After trimming, the text needs exactly one dot and two integers. For example,
            // "2.6.1" and "2" throw ArgumentException, and "2.x" throws from Int32.Parse.
            string[] lArray = pvVersion.Trim().Split('.');
            if (lArray.Length != 2)
                throw new ArgumentException("Argument format invalid. Argument should consist of 2 integers seperated by a . char");

            Major = Int32.Parse(lArray[0], CultureInfo.InvariantCulture);
            Minor = Int32.Parse(lArray[1], CultureInfo.InvariantCulture);
        }

        public int CompareTo(PWSimpleVersion other)
        {
            // Any instance sorts after null.
            if ((object)other == null) return 1;
            if (Major != other.Major) return Major.CompareTo(other.Major);
            return Minor.CompareTo(other.Minor);
        }

        public override bool Equals(object obj)
        {
            PWSimpleVersion lCompare = obj as PWSimpleVersion;
            return lCompare != null && lCompare.Major == Major && lCompare.Minor == Minor;
        }

        public override int GetHashCode()
        {
            // Major shifted into the high bits separates, for example, 2.6 (0x20006) from 6.2
            // (0x60002); Equals still decides between equal hashes.
            return (Major << 16) ^ Minor;
        }

        public override string ToString()
        {
            return Major.ToString(CultureInfo.InvariantCulture) + "." + Minor.ToString(CultureInfo.InvariantCulture);
        }

        public static bool operator ==(PWSimpleVersion a, PWSimpleVersion b)
        {
            // Two nulls are equal; null and an instance are not.
            if ((object)a == null) return (object)b == null;
            return a.Equals(b);
        }

        public static bool operator !=(PWSimpleVersion a, PWSimpleVersion b)
        {
            return !(a == b);
        }

        public static bool operator <(PWSimpleVersion a, PWSimpleVersion b)
        {
            // Null sorts before any instance, matching CompareTo, and null is not less than null.
            return (object)a == null ? (object)b != null : a.CompareTo(b) < 0;
        }

        public static bool operator >(PWSimpleVersion a, PWSimpleVersion b)
        {
            // Built on <, so the null handling is the same.
            return b < a;
        }
    }
}
