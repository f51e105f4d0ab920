#region using directives
using System;
// ReSharper disable RedundantUsingDirective
using System.Reflection;
// ReSharper restore RedundantUsingDirective
#endregion using directives

namespace Valnelix.IO.Utilities
{
	/// <summary>
	/// Class that contains helperfunctions for the Valnelix.IO library.
	/// </summary>
	public static class TypeChecking
	{
		/// <summary>
		/// Checks if <paramref name="pvClass"/> implements <paramref name="pvInterface"/>
		/// </summary>
		/// <param name="pvClass">The class that needs to be checked.</param>
		/// <param name="pvInterface">The interface that needs to be implemented.</param>
		/// <returns>Depending on the type checking, the value is false or true.</returns>
		public static bool ClassImplementsInterface(this Type pvClass, Type pvInterface)
		{
			// Null arguments return false without any checks. Non-null arguments that are the
			// wrong kind of type throw instead.
			if (pvClass == null || pvInterface == null)
			{
				return false;
			}
			if (!pvInterface.IsInterface)
			{
				throw new ArgumentException("Interface variable is not an interface");
			}
			if (!pvClass.IsClass)
			{
				throw new ArgumentException("Class variable is not a class");
			}
		    // Compares interfaces for exact equality. Open generic interfaces do not match their
		    // constructed forms.
		    foreach (Type objInterface in pvClass.GetInterfaces())
			{
				if (objInterface == pvInterface)
				{
					return true;
				}
			}
			return false;
		}
	}
}
