using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Logs.CumulativeLogs
{
	/// <summary>
	/// Custom sorting routine for <see cref="CumulativeLog"/> instances used in <see cref="CumulativeLogCollection"/>
	/// </summary>
	public class CumulativeLogComparer : Comparer<CumulativeLog>
	{
		/// <summary>
		/// Defaults to sorting on Type. The property name is case-sensitive and must name a public
		/// property.
		/// </summary>
		private string _property;
		private ListSortDirection _direction;

		/// <summary>
		/// Create a comparer that sorts on the <code>Type</code> field in an ascending sort direction
		/// </summary>
		/// <remarks>Default constructor, sorts on the <code>Type</code> field</remarks>
		public CumulativeLogComparer()
			: this("Type", ListSortDirection.Ascending)
		{
		}

		/// <summary>
		/// Create a comparer that sorts on the give field in an ascending sort direction
		/// </summary>
		/// <param name="property"></param>
		public CumulativeLogComparer(string property)
			: this(property, ListSortDirection.Ascending)
		{
		}

		/// <summary>
		/// Create a comparer that sorts on the give field in the given sort direction
		/// </summary>
		/// <param name="property"></param>
		/// <param name="direction"></param>
		public CumulativeLogComparer(string property, ListSortDirection direction)
		{
			_property = property;
			_direction = direction;
		}

		/// <summary>
		/// Compares to instances
		/// </summary>
		/// <param name="item1"></param>
		/// <param name="item2"></param>
		/// <returns><code>-1</code> when <code>item1</code> is smaller than <code>item2</code>, <code>0</code> when both instances are equal, and <code>1</code> when <code>item1</code> is larger than <code>item2</code></returns>
		public override int Compare(CumulativeLog item1, CumulativeLog item2)
		{
			int result = CompareValues(item1, item2);

			// Descending negates the whole result, so nulls sort first ascending and last
			// descending, e.g. Compare(null, log) gives -1, then 1.
			return (_direction == ListSortDirection.Ascending ? result : result * -1);
		}

		/// <summary>
		/// Actual value comparison
		/// </summary>
		/// <param name="item1"></param>
		/// <param name="item2"></param>
		/// <returns><code>-1</code> when <code>item1</code> is smaller than <code>item2</code>, <code>0</code> when both instances are equal, and <code>1</code> when <code>item1</code> is larger than <code>item2</code></returns>
		private int CompareValues(CumulativeLog item1, CumulativeLog item2)
		{
			// do the easy nulls
			if (item1 == null && item2 == null)
				return 0;

			// Unlike the other comparers, this one sorts a null item before any non-null one.
			if (item1 == null && item2 != null)
				return -1;

			if (item1 != null && item2 == null)
				return 1;

			// we got in this point because there were no nulls
			// lets see if anything was set at the start
			if (String.IsNullOrEmpty(_property))
				return 0;

			// use reflection to get the actual data telling us the Type the data is in
			// and also the data itself
			var pi1 = item1.GetType().GetProperty(_property);
			// Looked up on each runtime type separately. A type lacking the property sorts first.
			var pi2 = item2.GetType().GetProperty(_property);

			if (pi1 == null && pi2 == null)
				return 0;

			if (pi1 == null && pi2 != null)
				return -1;

			if (pi1 != null && pi2 == null)
				return 1;

			// Reflection here only decides null ordering. The values themselves are compared below
			// through typed members.
			var val1 = pi1.GetValue(item1, null);
			var val2 = pi2.GetValue(item2, null);

			if (val1 == null && val2 == null)
				return 0;

			if (val1 == null && val2 != null)
				return -1;

			if (val1 != null && val2 == null)
				return 1;

			// we got here because there are no nulls
			switch (_property)
			{
				// Only Unit and Type are ordered. Any other existing property with non-null values
				// compares equal.
				case "Unit":
					return item1.Unit.CompareTo(item2.Unit);
				case "Type":
					return item1.Type.CompareTo(item2.Type);
			}

			return 0;
		}
	}
}
