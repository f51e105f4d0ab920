/*
 * Base of script objects such as http and math, which are used by name and carry no value. Parse
 * maps a name to an instance. Comparing, cloning, referencing and reading Value each throw
 * PteException.
 */
using System;

namespace Valnelix.Net.PTE.Objects
{
	public abstract class PWStatic: IPWValue
	{
		public PWValueInfo _info;

		public static void Init()
		{}

		public bool IsValueType
		{
			get { return true; }
		}

		public static PWStatic Parse(Parser.PteExpression expr, string name)
		{
			// A name followed by '(' is treated as a call rather than a static object, so null is
			// returned.
			if (expr.Script.CurrentChar=='(' )
				return null;
			switch (name)
			{
				case "file":
					return new PWFile();
				case "http":
					return new PWHttp();
				case "math":
					return new PWMath();
				case "regex":
					return new PWRegEx();
				case "request":
					// "request" returns the parser's own shared instance, while the other names
					// create a new object on each use.
					return expr.Parser._request;
				case "system":
					return new PWSystem();
			}
			return null;
		}

		public PWValueInfo Info { get { return _info; } }
		public PWStatic()
		{
			_info = new PWValueInfo(GetType());
			_info.IsStatic = true;
		}

		public int CompareTo(object obj)
		{
			throw new PteException("Can not compare a static object '{0}'.", _info.TypeName);
		}

		public bool Equals(IPWValue val2)
		{
			throw  new PteException("Can not compare a static object '{0}'.", _info.TypeName);
		}

		public IPWValue Clone()
		{
			throw new PteException("Can not clone a static object '{0}'.", _info.TypeName);
		}

		// used when passing to set.vars
		public IPWValue Reference()
		{
			throw new PteException("Can not reference a static object '{0}'.", _info.TypeName);
		}

		public object Value
		{
			get { throw new PteException("Static object '{0}' has no value.", _info.TypeName); }
		}

		public override string ToString()
		{
			return _info.TypeName;
		}

		// useful to render things like DateTime
		public virtual string ToString(string format)
		{
			return _info.TypeName;
		}

		public IPWValue Base
		{
			get { return this; }
		}

		/// <summary>
		/// No operator applies to a static object, so every one gives null.
		/// </summary>
		public object Operate(Parser.PteExpression exp, string oper, IPWValue obj2)
		{
			return null;
		}

		/// <summary>
		/// Subclasses override this to add members and fall back here for classname and registered
		/// custom methods.
		/// </summary>
		public virtual object Member(Parser.PteExpression expr, string name)
		{
			switch (name)
			{
				case "classname":
					return _info.TypeName;
			}

			return Info.ObjectType.RunCustomMethod(expr, this, name);
		}

		private static PWObjectType _type = PWObjectType.RegisterType(typeof(PWStatic), "Static");
	}
}
