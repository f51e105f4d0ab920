/*
 * Compares interval logs by one property named at construction; the default is Type, ascending.
 * Nulls sort first at each level, checked in turn: missing items, then missing properties, then
 * null values. Descending order negates the whole result, so nulls then come last.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Valnelix.Rest.Core.DataModel.Logs.IntervalLogs
{
    public class IntervalLogComparer : Comparer<IntervalLog>
    {
        private string _property;
        private ListSortDirection _direction;

        /// <summary>
        /// Default sort key is the Type property in ascending order.
        /// </summary>
        public IntervalLogComparer()
            : this("Type",ListSortDirection.Ascending)
        { }

        public IntervalLogComparer(string property)
            : this(property, ListSortDirection.Ascending)
        { }

        public IntervalLogComparer(string property, ListSortDirection direction)
        {
            _property = property;
            _direction = direction;
        }

        public override int Compare(IntervalLog item1, IntervalLog item2)
        {
            var compare = CompareValues(item1, item2);
            // Any direction other than Ascending reverses the result, e.g. a comparison of -1
            // becomes 1.
            if (_direction != ListSortDirection.Ascending)
                return compare * -1;
            return compare;
        }

        private int CompareValues(IntervalLog item1, IntervalLog item2)
        {
            if (item1 == null && item2 == null) return 0;
            if (item1 == null && item2 != null) return -1;
            if (item1 != null && item2 == null) return 1;

            // A null or empty property name makes every non-null pair equal, so a sort leaves them
            // in no particular order.
            if (string.IsNullOrEmpty(_property)) return 0;

            // Reflection only checks that the named property exists on each runtime type and that
            // its value is non-null; the comparison below uses typed access.
            var prop1 = item1.GetType().GetProperty(_property);
            var prop2 = item2.GetType().GetProperty(_property);

            if (prop1 == null && prop2 == null) return 0;
            if (prop1 == null && prop2 != null) return -1;
            if (prop1 != null && prop2 == null) return 1;

            var obj1 = prop1.GetValue(item1, null);
            var obj2 = prop2.GetValue(item2, null);

            if (obj1 == null && obj2 == null) return 0;
            if (obj1 == null && obj2 != null) return -1;
            if (obj1 != null && obj2 == null) return 1;

            // Only Unit and Type are really compared; any other existing property name makes all
            // non-null pairs equal.
            switch (_property)
            {
                case "Unit":
                    return item1.Unit.CompareTo(item2.Unit);
                case "Type":
                    return item1.Type.CompareTo(item2.Type);
                default:
                    return 0;
            }
        }
    }
}
