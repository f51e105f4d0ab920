/*
 * Exposes a static "Math" script object whose members are looked up by name. Constants are
 * returned directly. Function arguments are first checked by the expression's ExpectArgs or
 * Expect1Arg against PWFloat. Results come back as raw .NET doubles, or an int for sign. Unknown
 * names fall through to the PWStatic base.
 */
using System;
using Valnelix.Settings;
using Valnelix.Net.PTE.Parser;
using System.Net.Sockets;

namespace Valnelix.Net.PTE.Objects
{
	/// <summary>
	/// Summary description for PWMath.
	/// </summary>
	public class PWMath: PWStatic
	{
    public PWMath():base(){}

		/// <summary>
		/// The registered name also builds the label passed to the argument checks, for example
		/// "Math.log".
		/// </summary>
		private static PWObjectType _type = PWObjectType.RegisterType(typeof(PWMath),"Math");

    public static void Init(){}

		public override object Member(PteExpression expr, string name)
		{
			PWArray args;
			switch (name)
			{
				case "e":
					return Math.E;

				// log(a, b) is the logarithm of a in base b, so log(8, 2) gives 3.
				case "log":
					args = expr.ExpectArgs(_type.Name+"."+name,typeof(PWFloat),typeof(PWFloat));
					// The (double) casts unbox Value, so they succeed only when the checked
					// PWFloat arguments hold boxed doubles.
					return Math.Log((double) args[0].Value,(double) args[1].Value);

				case "max":
					args = expr.ExpectArgs(_type.Name+"."+name,typeof(PWFloat),typeof(PWFloat));
					return Math.Max((double) args[0].Value,(double) args[1].Value);

				case "min":
					args = expr.ExpectArgs(_type.Name+"."+name,typeof(PWFloat),typeof(PWFloat));
					return Math.Min((double) args[0].Value,(double) args[1].Value);

				case "pi":
					return Math.PI;

				case "pow":
					args = expr.ExpectArgs(_type.Name+"."+name,typeof(PWFloat),typeof(PWFloat));
					return Math.Pow((double) args[0].Value,(double) args[1].Value);

				case "abs":
					// Expect1Arg returns the single checked argument, which is cast to PWFloat to
					// read its Float value.
					double abs = ((PWFloat) expr.Expect1Arg(_type.Name+"."+name,typeof(PWFloat))).Float;
					return Math.Abs(abs);

				case "ceil":
					double ceil = ((PWFloat) expr.Expect1Arg(_type.Name+"."+name,typeof(PWFloat))).Float;
					return Math.Ceiling(ceil);

				case "floor":
					double floor = ((PWFloat) expr.Expect1Arg(_type.Name+"."+name,typeof(PWFloat))).Float;
					return Math.Floor(floor);

				case "round":
					double round = ((PWFloat) expr.Expect1Arg(_type.Name+"."+name,typeof(PWFloat))).Float;
					// Midpoints round away from zero: 2.5 gives 3 and -2.5 gives -3, where the
					// default banker's rounding would give 2 and -2.
					return Math.Round(round, MidpointRounding.AwayFromZero);

				case "sign":
					double sign = ((PWFloat) expr.Expect1Arg(_type.Name+"."+name,typeof(PWFloat))).Float;
					// Returns an int of -1, 0 or 1; Math.Sign throws ArithmeticException for NaN.
					return Math.Sign(sign);

				default:
					// Anything not handled above, including unknown names, is resolved by
					// PWStatic.
					return base.Member(expr,name);
			}
		}
	}
}
