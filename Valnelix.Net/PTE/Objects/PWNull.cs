/*
 * Script null value registered as "Null" when the static field initializes. Its Value is CLR null,
 * and it handles only "=", "==" and "!=".
 */
using System;
using Valnelix.Net.PTE.Parser;
using Valnelix.Net.PTE.Objects;

namespace Valnelix.Net.PTE.Objects
{
    public class PWNull : PWObject
    {
        private static PWObjectType _type = PWObjectType.RegisterType(typeof(PWNull), "Null");
        public static void Init()
        {
        }

        public PWNull()
        {
        }

        public PWNull(PWNull val)
        {

        }

        public override string ToString()
        {
            return "Null";
        }

        public override IPWValue Clone()
        {
            return new PWNull();
        }

        public override Object Value
        {
            get { return null; }
        }

        public override Object Operate(PteExpression exp, string oper, IPWValue obj2)
        {
            switch (oper)
            {
                case "=":
                    return new PWNull();
                // A missing operand (null) counts as equal to Null, so "==" gives true and "!="
                // gives false. Every other operator returns null.
                case "==": return obj2 != null ? obj2 is PWNull : true;
                case "!=": return obj2 == null ? false : !(obj2 is PWNull);
            }
            return null;
        }

    }
}
