using System;
using Valnelix.Net.PTE.Parser;

namespace Valnelix.Net.PTE.Objects
{
    /// <summary>
    /// Value of a variable or array element that was never set. It prints as an empty string.
    /// For a missing array element, CouldBeValue is the element an assignment would add.
    /// </summary>
    public class PWUndefined : PWObject
    {
        private static PWObjectType _type = PWObjectType.RegisterType(typeof(PWUndefined), "Undefined");

        public static void Init()
        {
        }

        public PWUndefined()
        {
        }

        public PWArrayElement CouldBeValue { get; set; }

        public override object Value
        {
            get { return null; }
        }

        public override string ToString()
        {
            return "";
        }

        public override string ToString(string format)
        {
            return "";
        }

        public override int GetHashCode()
        {
            return 0;
        }

        public override bool Equals(IPWValue val2)
        {
            return val2 is PWUndefined;
        }

        public override int CompareTo(object y)
        {
            return y is PWUndefined ? 0 : -1;
        }

        public override IPWValue Clone()
        {
            return new PWUndefined();
        }

        public override IPWValue Reference()
        {
            return new PWUndefined();
        }

        /// <summary>
        /// "||" gives the right operand, so "$x || 'default'" falls back when $x was never set.
        /// </summary>
        public override object Operate(PteExpression exp, string oper, IPWValue obj2)
        {
            switch (oper)
            {
                case "==": return obj2 == null || obj2 is PWUndefined;
                case "!=": return obj2 != null && !(obj2 is PWUndefined);
                case "||": return obj2 ?? this;
            }
            return null;
        }
    }
}
