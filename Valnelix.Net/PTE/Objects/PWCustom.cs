/*
 * Wraps an arbitrary .NET object as a script value so it can be passed around, compared and
 * queried like built-in values. The type is registered under "CustomObject" when its static fields
 * initialize. Each instance builds its PWValueInfo from its runtime type, so subclasses report
 * their own type. Comparison and equality look only at the wrapped object. Member lookups answer
 * "classname" directly and hand every other name to the object type's custom methods.
 */
using System;
using Valnelix.Settings;
using Valnelix.Net.PTE.Parser;

namespace Valnelix.Net.PTE.Objects
{
	/// <summary>
	/// A PWCustom variable contains a custom variable, not defined by the core application
	/// </summary>
	public class PWCustom: IPWValue, IEquatable<IPWValue>
	{
    /// <summary>
    /// Built from GetType() in every constructor, so a subclass gets its own type info, not
    /// PWCustom's.
    /// </summary>
    protected PWValueInfo _info;
    /// <summary>
    /// Stays null when the parameterless constructor is used, and nothing in this class sets it
    /// afterwards.
    /// </summary>
    protected Object _value;

    private static PWObjectType _type = PWObjectType.RegisterType(typeof(PWCustom),"CustomObject");

    public static void Init(){}

    public virtual bool IsValueType { get { return false; } }

		public PWValueInfo Info { get { return _info;} }

		public PWCustom()
    {
      _info = new PWValueInfo(this.GetType());
    }

    public PWCustom(Object obj)
    {
      _value = obj;
      _info = new PWValueInfo(this.GetType());
    }

    public PWCustom(PWCustom val)
    {
      _value = val._value;
      _info = new PWValueInfo(this.GetType());
    }

    /// <summary>
    /// Every other value type is rejected: _info is set first only so the exception can name the
    /// target type, then the constructor always throws.
    /// </summary>
    public PWCustom(IPWValue val)
    {
      _info = new PWValueInfo(this.GetType());
      throw new PteException("Invalid cast from type '{0}' to type '{1}'", val.Info.TypeName, _info.TypeName);
    }

		/// <summary>
		/// Returns only 0 or -1, never 1, so this is an identity test rather than an ordering. The
		/// object operator != compares references, and any non-PWCustom argument gives -1.
		/// </summary>
		public virtual int CompareTo(object y)
		{
			PWCustom val2 = y as PWCustom;
			if (val2 != null)
			{
				if (_value != val2.Value)
					return -1;
				return 0;
			}
			return -1;
		}

    /// <summary>
    /// Uses object reference equality on the two Value properties, so any IPWValue wrapping the
    /// same instance counts as equal.
    /// </summary>
    public bool Equals(IPWValue val2)
    {
      return _value == val2.Value;
    }

		public override int GetHashCode()
		{
			return _value.GetHashCode();
		}

		public override string ToString()
		{
			return _info.Name+"="+_value.ToString();
		}

    public virtual string ToString(string format)
    {
      return _info.Name+"="+_value.ToString();
    }

		/// <summary>
		/// Clone and Reference both return a new wrapper around the same object reference, so
		/// changes to the wrapped object show through either result.
		/// </summary>
		public virtual IPWValue Clone() { return new PWCustom(_value); }

		public virtual IPWValue Reference() { return new PWCustom(_value); }

		public object Value { get {return _value;} }
    
    public IPWValue Base { get {return this;} }

    /// <summary>
    /// Every operator yields null here; subclasses override this to support operators.
    /// </summary>
    public virtual object Operate(PteExpression exp, string oper, IPWValue obj2)
		{
			return null;
		}

    public virtual object Member(PteExpression expr, string name)
    {
			switch (name)
			{
				case "classname":
					return _info.TypeName;
			}

    	// Names other than "classname" go to the custom methods registered for this value's object
    	// type.
    	return Info.ObjectType.RunCustomMethod(expr, this, name);
    }
	}
}
