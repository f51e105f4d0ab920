/*
 * Holds a four-part version split into a base version and a command-group version, with ordering,
 * equality and text conversion. The string constructor and ToString use the same dotted form, so a
 * value round-trips through text. CompareTo orders by the same four fields that Equals compares,
 * so the two agree on equality.
 */
using System;

namespace Valnelix.IO.DataTypes
{
    public class PWComplexVersion : IComparable<PWComplexVersion>
    {
        #region IComparable<PWComplexVersion> Members

        public int CompareTo(PWComplexVersion other)
        {
            if (BaseMajor > other.BaseMajor)
                return 1;
            else if (BaseMajor == other.BaseMajor)
            {
                if (BaseMinor > other.BaseMinor)
                    return 1;
                else if (BaseMinor == other.BaseMinor)
                {
                    if (CommandGroupMajor > other.CommandGroupMajor)
                        return 1;
                    else if (CommandGroupMajor == other.CommandGroupMajor)
                    {
                        if (CommandGroupMinor > other.CommandGroupMinor)
                            return 1;
                        else if (CommandGroupMinor == other.CommandGroupMinor)
                            return 0;
                        else
                            return -1;
                    }
                    else
                        return -1;
                }
                else
                    return -1;
            }
            else
                return -1;
        }

        #endregion

        public int CommandGroupMajor { get; private set; }

        public int CommandGroupMinor { get; private set; }

        public int BaseMajor { get; private set; }

        public int BaseMinor { get; private set; }

        public PWSimpleVersion BaseVersion
        {
            get { return new PWSimpleVersion(BaseMajor, BaseMinor); }
        }

        public PWSimpleVersion CommandVersion
        {
            get { return new PWSimpleVersion(CommandGroupMajor, CommandGroupMinor); }
        }

        public PWComplexVersion(string pvVersion)
        {
            String[] lArray = pvVersion.Split('.');
            if (lArray.Length == 4)
            {
                BaseMajor = Int32.Parse(lArray[0]);
                BaseMinor = Int32.Parse(lArray[1]);

                CommandGroupMajor = Int32.Parse(lArray[2]);
                CommandGroupMinor = Int32.Parse(lArray[3]);
            }
            else
                throw new ArgumentException("Argument format invalid. Argument should consist of 4 integers seperated by a . char");
        }

        public PWComplexVersion(int pvBaseMajor, int pvBaseMinor, int pvCommandMajor, int pvCommandMinor)
        {
            BaseMajor = pvBaseMajor;
            BaseMinor = pvBaseMinor;

            CommandGroupMajor = pvCommandMajor;
            CommandGroupMinor = pvCommandMinor;
        }

        public override bool Equals(object obj)
        {
            PWComplexVersion lCompare = obj as PWComplexVersion;
            if (lCompare == null) return false;
            else if (lCompare.BaseMajor == BaseMajor && lCompare.BaseMinor == BaseMinor && lCompare.CommandGroupMajor == CommandGroupMajor && lCompare.CommandGroupMinor == CommandGroupMinor) return true;
            else return false;
        }

        public override int GetHashCode()
        {
            return CommandGroupMajor + CommandGroupMinor + BaseMajor + BaseMinor;
        }

        public override string ToString()
        {
            return BaseMajor + "." + BaseMinor + "." + CommandGroupMajor + "." + CommandGroupMinor;
        }
    }
}
