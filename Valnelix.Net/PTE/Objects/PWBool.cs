/*
 * Script boolean value that converts other values through their numeric form and supports the
 * equality and logical operators.
 */
using System;

namespace Valnelix.Net.PTE.Objects
{
	public class PWBool: PWObject
	{
		public static void Init()
		{}

		private static bool ToBool(IPWValue val)
		{
			if (val.Value is bool)
				return (bool)val.Value;
			return PWFloat.ToFloat(val)!=0.0d;
		}

		public PWBool(bool b)
		{ _value = b; }

		public PWBool(PWBool b)
		{
			if (b == null)
				_value = false;
			else
				_value = b._value;
		}

		/// <summary>
		/// Any non-PWBool value is read as a number: NaN and 0 give false and anything else gives
		/// true, so 2.5 becomes true.
		/// </summary>
		public PWBool(IPWValue var)
		{
			switch (var)
			{
				case PWBool varb:
					_value = varb.Bool;
					break;
				default:
					double f = PWFloat.ToFloat(var);
					_value = !double.IsNaN(f) && f != 0.0;
					break;
			}
		}

		/// <summary>
		/// An argument that is not a PWBool sorts as -1. Otherwise false orders before true, as
		/// with bool.CompareTo.
		/// </summary>
		public override int CompareTo(object y)
		{
			PWBool v = y as PWBool;
			if (v == null)
				return -1;
			return Bool.CompareTo(v.Bool);
		}

		/// <summary>
		/// If converting val2 throws, the values are taken as unequal and the error is not passed
		/// on.
		/// </summary>
		public override bool Equals(IPWValue val2)
		{
			try
			{
				return Bool == new PWBool(val2).Bool;
			}
			catch
			{
				return false;
			}
		}

		public override string ToString()
		{
			return (bool)_value ? "True" : "False";
		}

		public override IPWValue Clone()
		{
			return new PWBool(Bool);
		}

		public bool Bool
		{
			get{ return (bool)_value; }
		}

		/// <summary>
		/// The right operand is coerced as in the constructor. A null operand gives null, as does
		/// any operator other than ==, !=, &amp;&amp;, || and ^.
		/// </summary>
		public override object Operate(Parser.PteExpression exp, string oper, IPWValue obj2)
		{
			if (obj2 == null)
				return null;
			bool other = (new PWBool(obj2)).Bool;
			switch (oper)
			{
				case "==":
					return Bool == other;
				case "!=":
					return Bool != other;
				case "&&":
					return Bool && other;
				case "||":
					return Bool || other;
				case "^":
					return Bool ^ other;
			}
			return null;
		}

		private static PWObjectType _type = PWObjectType.RegisterType(typeof(PWBool), "Bool");
	}
}
