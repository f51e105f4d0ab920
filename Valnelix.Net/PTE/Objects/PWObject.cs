/*
 * Base of the script's value types, holding the wrapped CLR value in _value. Box and Unbox convert
 * between CLR objects and script values, and Construct builds values for cast names. Before their
 * generic fallback, Box and Unbox use handlers hooked in through the BoxCustom and UnboxCustom
 * events. Members other than classname go to the custom methods of the type's PWObjectType.
 */
using System;
using System.Collections.Generic;

namespace Valnelix.Net.PTE.Objects
{
	public abstract class PWObject: IPWValue, IEquatable<IPWValue>
	{
		public delegate IPWValue CustomBoxHandler(object obj);
		public delegate IPWValue CustomUnboxHandler(object obj);

		private static CustomBoxHandler _customBoxHandler;
		private static CustomUnboxHandler _customUnboxHandler;

		public static event CustomBoxHandler BoxCustom
		{
			// The handler is added with a compare-and-swap loop. The combined delegate is stored
			// only if the field still holds the one it was built from; otherwise the loop retries
			// with the newer value, so concurrent subscribers are not lost.
			add
			{
				CustomBoxHandler h = _customBoxHandler;
				CustomBoxHandler hh = _customBoxHandler;
				do
				{
					h = hh;
					CustomBoxHandler oh = (CustomBoxHandler)System.Delegate.Combine(h, (CustomBoxHandler)value);
					hh = System.Threading.Interlocked.CompareExchange<CustomBoxHandler>
					     (ref _customBoxHandler, oh, h);
				}
				while (hh != h);
			}
			remove
			{
				CustomBoxHandler h = _customBoxHandler;
				CustomBoxHandler hh = _customBoxHandler;
				do
				{
					h = hh;
					CustomBoxHandler oh = (CustomBoxHandler)System.Delegate.Remove(h, (CustomBoxHandler)value);
					hh = System.Threading.Interlocked.CompareExchange<CustomBoxHandler>
					     (ref _customBoxHandler, oh, h);
				}
				while (hh != h);
			}
		}

		public static event CustomUnboxHandler UnboxCustom
		{
			add
			{
				CustomUnboxHandler h = _customUnboxHandler;
				CustomUnboxHandler hh = _customUnboxHandler;
				do
				{
					h = hh;
					CustomUnboxHandler oh = (CustomUnboxHandler)System.Delegate.Combine(h, (CustomUnboxHandler)value);
					hh = System.Threading.Interlocked.CompareExchange<CustomUnboxHandler>
					     (ref _customUnboxHandler, oh, h);
				}
				while (hh != h);
			}
			remove
			{
				CustomUnboxHandler h = _customUnboxHandler;
				CustomUnboxHandler hh = _customUnboxHandler;
				do
				{
					h = hh;
					CustomUnboxHandler oh = (CustomUnboxHandler)System.Delegate.Remove(h, (CustomUnboxHandler)value);
					hh = System.Threading.Interlocked.CompareExchange<CustomUnboxHandler>
					     (ref _customUnboxHandler, oh, h);
				}
				while (hh != h);
			}
		}
		public PWValueInfo _info;
		protected object _value;

		public static void Init()
		{}

		public virtual bool IsValueType
		{
			get { return true; }
		}

		/// <summary>
		/// Returns null for any name other than datetime, float, string, ldap and array. datetime
		/// with no argument takes the current time, and string takes an optional second string that
		/// is passed on to PWString.
		/// </summary>
		public static PWObject Construct(Parser.PteExpression expr, string name)
		{
			IPWValue val;
			PWArray array;
			switch (name)
			{
				case "datetime":
					array = expr.ExpectArgs(name+".Cast", new Type[]{ null }, 0);
					if (array.Count!=0)
						return new PWDateTime(array[0]);
					return new PWDateTime(DateTime.Now);
				case "float":
					val = expr.Expect1Arg(name+".Cast", null);
					return new PWFloat(val);
				case "string":
					array = expr.ExpectArgs(name+".Cast", new Type[]{ null, typeof(PWString) }, 1);
					if (array.Count>1)
						return new PWString(array[0], array[1].ToString());
					return new PWString(array[0]);
				case "ldap":
					array = expr.ExpectArgs(name+".Cast", new Type[]{ typeof(PWString),typeof(PWString),typeof(PWString) }, 3);
					return new PWLdap(array[0].ToString(), array[1].ToString(), array[2].ToString());
				case "array":
					val = expr.Expect1Arg(name+".Cast", typeof(PWArray));
					return new PWArray((PWArray)val);
			}

			return null;
		}

		/// <summary>
		/// The order of checks matters. Existing script values pass through unchanged, and every
		/// numeric type becomes PWFloat. PWArrayElement is checked before the collections, and
		/// IDictionary before ICollection, since dictionaries are also collections. When several
		/// custom handlers are subscribed, the result is the last one's.
		/// </summary>
		public static IPWValue Box(object obj)
		{
			if (obj == null)
				return new PWNull();
			if (obj is IPWValue)
				return (IPWValue)obj;
			if (obj is double)
				return new PWFloat((double)obj);
			if (obj is float)
				return new PWFloat((float)obj);
			if (obj is int)
				return new PWFloat((int)obj);
			if (obj is long)
				return new PWFloat((double)(long)obj);
			if (obj is String)
				return new PWString(obj.ToString());
			if (obj is DateTime)
				return new PWDateTime((DateTime)obj);
			if (obj is bool)
				return new PWBool((bool)obj);
			if (obj is PWArrayElement)
				return new PWElement((PWArrayElement)obj);
			if (obj is System.Collections.IDictionary)
				return new PWArray((System.Collections.IDictionary)obj);
			if (obj is System.Collections.ICollection)
				return new PWArray((System.Collections.ICollection)obj);

			if (_customBoxHandler != null)
				return _customBoxHandler(obj);
			return new PWCustom(obj); // non-intelligent cast
		}

		/// <summary>
		/// A PWArray yields its Values and any other PWObject its Value. The custom handler runs
		/// before the general IPWValue case, so when one is set it also receives other IPWValue
		/// implementations and plain objects.
		/// </summary>
		public static object Unbox(object obj)
		{
			if (obj == null)
				return null;
			if (obj is PWArray)
				return ((PWArray)obj).Values;
			if (obj is PWObject)
				return ((IPWValue)obj).Value;
			if (_customUnboxHandler != null)
				return _customUnboxHandler(obj);
			if (obj is IPWValue)
				return ((IPWValue)obj).Value;
			return obj;
		}

		public PWValueInfo Info { get { return _info; } }
		public PWObject()
		{
			_info = new PWValueInfo(GetType());
		}

		public PWObject(object obj)
		{
			_value = obj;
			_info = new PWValueInfo(GetType());
		}

		/// <summary>
		/// A derived constructor that chains to this overload raises an invalid-cast error naming
		/// both script types.
		/// </summary>
		public PWObject(IPWValue val)
		{
			throw new PteException("Invalid cast from type '{0}' to type '{1}'",
				PWObjectType.GetTypeName(val.GetType()),
				PWObjectType.GetTypeName(GetType()));
		}

		/// <summary>
		/// Compares _value by reference. The result is 0 only when both hold the same object, and
		/// -1 otherwise, including for arguments that are not PWObjects.
		/// </summary>
		public virtual int CompareTo(object y)
		{
			PWObject v = y as PWObject;
			if (v != null)
			{
				if (_value != v._value)
					return -1;
				return 0;
			}
			return -1;
		}

		public virtual bool Equals(IPWValue val2)
		{
			return GetType() == val2.GetType() && ReferenceEquals(Value, val2.Value);
		}

		public override int GetHashCode()
		{
			return _value.GetHashCode();
		}

		public override string ToString()
		{
			try
			{
				return _value.ToString();
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		// useful to render things like DateTime
		public virtual string ToString(string format)
		{
			try
			{
				return _value.ToString();
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public virtual IPWValue Clone()
		{
			// Clone and Reference box _value again. A _value that is already an IPWValue comes
			// back as the same instance.
			return Box(_value);
		}

		// used when passing to set.vars
		public virtual IPWValue Reference()
		{
			return Box(_value);
		}

		public virtual object Value
		{
			get{ return _value; }
		}

		public virtual IPWValue Base
		{
			get{ return this;}
		}

		/// <summary>
		/// The base type handles only "||", which yields the left operand itself; any other
		/// operator gives null.
		/// </summary>
		public virtual object Operate(Parser.PteExpression exp, string oper, IPWValue obj2)
		{
			switch (oper)
			{
				case "||":
					return this;
			}
			return null;
		}

		public virtual object Member(Parser.PteExpression expr, string name)
		{
			switch (name)
			{
				case "classname":
					return _info.TypeName;
			}

			return Info.ObjectType.RunCustomMethod(expr, this, name);
		}
	}
}
