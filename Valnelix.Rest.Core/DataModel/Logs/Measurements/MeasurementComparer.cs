/*
 * Orders Measurement objects by a named property, LogDate ascending by default; LogHelper uses it
 * with LogDate descending to bring the newest measurement to index 0. Compare gets a result from
 * CompareValues and flips its sign for any direction other than Ascending. CompareValues first
 * puts null items, then items whose runtime type lacks the property, then null property values
 * ahead of the rest. Only after that does it compare LogDate or TariffIndicator; any other
 * property name gives 0.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace Valnelix.Rest.Core.DataModel.Logs.Measurements
{
	public class MeasurementComparer : Comparer<Measurement>
	{
		private string _property;
		private ListSortDirection _direction;

		public MeasurementComparer() : this("LogDate", ListSortDirection.Ascending)
		{}

		public MeasurementComparer(string property) : this(property, ListSortDirection.Ascending)
		{}

		public MeasurementComparer(string property, ListSortDirection direction)
		{
			_property = property;
			_direction = direction;
		}

		public override int Compare(Measurement item1, Measurement item2)
		{
			int result = CompareValues(item1, item2);

			if (_direction == ListSortDirection.Ascending)
			{
				return result;
			}

			// Negation also reverses the null handling, so nulls and missing properties, which
			// come first when ascending, come last when descending.
			return result * -1;
		}

		private int CompareValues(Measurement item1, Measurement item2)
		{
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

			if (string.IsNullOrEmpty(_property))
			{
				return 0;
			}

			PropertyInfo propertyInfo1 = item1.GetType().GetProperty(_property);
			PropertyInfo propertyInfo2 = item2.GetType().GetProperty(_property);

			if (propertyInfo1 == null && propertyInfo2 == null)
			{
				return 0;
			}

			if (propertyInfo1 == null && propertyInfo2 != null)
			{
				return -1;
			}

			if (propertyInfo1 != null && propertyInfo2 == null)
			{
				return 1;
			}

			object value1 = propertyInfo1.GetValue(item1, null);
			object value2 = propertyInfo2.GetValue(item2, null);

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

			// All values should be good in here
			switch (_property)
			{
				case "LogDate":
					// A LogDate with no value boxes to null and is caught by the value checks
					// above, so .Value here always has a date to read.
					return item1.LogDate.Value.CompareTo(item2.LogDate.Value);

				case "TariffIndicator":
					return item1.TariffIndicator.CompareTo(item2.TariffIndicator);
			}

			// Default to no sorting
			return 0;
		}
	}
}
