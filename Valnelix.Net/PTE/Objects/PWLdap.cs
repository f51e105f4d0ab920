/*
 * Script value registered as "LDAP" whose constructors keep no state. It has no value, clones to a
 * fresh instance, and treats any other PWLdap or null as equal.
 */
namespace Valnelix.Net.PTE.Objects
{
	public class PWLdap: PWObject
	{
		public static void Init()
		{
		}

		public PWLdap()
		{}

		public PWLdap(PWLdap val)
		{}

		public PWLdap(string url, string usr, string passwd)
		{}

		public override string ToString()
		{ return  "LDAP"; }

		public override IPWValue Clone()
		{ return new PWLdap(); }

		public override object Value
		{ get{ return null; } }

		public override object Operate(Parser.PteExpression exp, string oper, IPWValue obj2)
		{
			switch (oper)
			{
				case "=":
					return new PWLdap();
				case "==":
					return obj2 == null || obj2 is PWLdap;
				case "!=":
					return obj2 != null && !(obj2 is PWLdap);
			}
			return null;
		}

		/// <summary>
		/// The "filter" member only checks its argument list, and every member returns null.
		/// </summary>
		public override object Member(Parser.PteExpression expr, string name)
		{
			switch (name)
			{
				case "filter":
					expr.ExpectArgs(_type.Name+"."+name);
					break;
			}
			return null;
		}

		private static PWObjectType _type = PWObjectType.RegisterType(typeof(PWLdap), "LDAP");
	}
}
