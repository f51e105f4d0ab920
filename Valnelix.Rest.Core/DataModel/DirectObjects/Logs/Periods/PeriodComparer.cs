using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

#region Usings

#endregion

namespace Valnelix.Rest.Core.DataModel.DirectObjects.Logs.Periods
{
	/// <summary>
	/// A class used for sorting <see cref="Period"/>.
	/// </summary>
	public class PeriodComparer : Comparer<Period>
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="Valnelix.Rest.Core.DataModel.DirectObjects.Logs.Periods.PeriodComparer"/> class.
		/// </summary>
		public PeriodComparer()
		{
			// With no arguments, periods sort by StartDate in ascending order.
			_property = "StartDate";
			_direction = ListSortDirection.Ascending;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Valnelix.Rest.Core.DataModel.DirectObjects.Logs.Periods.PeriodComparer"/> class.
		/// </summary>
		/// <param name="property">Property.</param>
		public PeriodComparer(string property)
		{
			_property = property;
			_direction = ListSortDirection.Ascending;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Valnelix.Rest.Core.DataModel.DirectObjects.Logs.Periods.PeriodComparer"/> class.
		/// </summary>
		/// <param name="property">Property.</param>
		/// <param name="direction">Direction.</param>
		public PeriodComparer(string property, ListSortDirection direction)
		{
			_property = property;
			_direction = direction;
		}

		#endregion

		#region Overriden Methods

		/// <summary>
		/// When overridden in a derived class, performs a comparison of two objects of the same type and returns a value indicating whether one object is less than, equal to, or greater than the other.
		/// </summary>
		/// <returns>Value Condition Less than zero<paramref name="x">x</paramref> is less than <paramref name="y">y</paramref>.Zero<paramref name="x">x</paramref> equals <paramref name="y">y</paramref>.Greater than zero<paramref name="x">x</paramref> is greater than <paramref name="y">y</paramref>.</returns>
		/// <param name="item1">The first object to compare.</param>
		/// <param name="item2">The second object to compare.</param>
		public override int Compare(Period item1, Period item2)
		{
			// Compare the result using the specified property and direction settings of the current instance of the property comparer
			int result = this.CompareValues(item1, item2);
			// Any direction other than Ascending reverses the result, so a comparison of 3 becomes
			// -3.
			if (_direction != ListSortDirection.Ascending)
			{
				result *= -1;
			}
			return result;
		}

		#endregion

        private String _property;
        private ListSortDirection _direction;

		#region Private Methods

		/// <summary>
		/// Compares the values.
		/// </summary>
		/// <returns>The values.</returns>
		/// <param name="item1">Item1.</param>
		/// <param name="item2">Item2.</param>
		private Int32 CompareValues(Period item1, Period item2)
		{
			// Nulls sort before non-null items, and two nulls count as equal.
			if (item1 == null && item2 == null)
			{
				return 0;
			}
			if (item1 == null && item2 != null)
			{
				return -1;
			}
			if (item1 != null && item2 == null)
			{
				return 1;
			}
			// A null or empty property name makes every pair equal, which leaves the order
			// unspecified.
			if (String.IsNullOrEmpty(_property))
			{
				return 0;
			}
			// The property is looked up by name on each runtime type, so a subclass can expose it
			// while the base type does not.
			PropertyInfo property1 = item1.GetType().GetProperty(_property);
			PropertyInfo property2 = item2.GetType().GetProperty(_property);
			// An item whose type lacks the property sorts before one that has it.
			if (property1 == null && property2 == null)
			{
				return 0;
			}
			if (property1 == null && property2 != null)
			{
				return -1;
			}
			if (property1 != null && property2 == null)
			{
				return 1;
			}
			Object value1 = property1.GetValue(item1, null);
			Object value2 = property2.GetValue(item2, null);
			// Null property values sort first, which also keeps the .Value calls below from seeing
			// a null.
			if (value1 == null && value2 == null)
			{
				return 0;
			}
			if (value1 == null && value2 != null)
			{
				return -1;
			}
			if (value1 != null && value2 == null)
			{
				return 1;
			}
			// Only these three names are actually compared; any other existing property leaves the
			// pair equal.
			switch (_property)
			{
			case "StartDate":
				return item1.StartDate.Value.CompareTo(item2.StartDate.Value);
			case "EndDate":
				return item1.EndDate.Value.CompareTo(item2.EndDate.Value);
			case "Interval":
				return item1.Interval.CompareTo(item2.Interval);
			}
			return 0;
		}

		#endregion
	}
}
