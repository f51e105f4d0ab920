/*
 * Orders Log objects by a property name looked up through reflection on each item's runtime type.
 * CompareValues ranks null items first, then items lacking the property, then null property
 * values, and compares the values themselves only for Unit and Type. Compare negates that result
 * for any direction other than ascending.
 */
namespace Valnelix.Rest.Core.DataModel.Logs
{
    using global::System.Collections.Generic;
    using global::System.ComponentModel;
    using global::System.Reflection;
    using DirectObjects;

    public class LogComparer : Comparer<Log>
    {
        private string _property;
        private ListSortDirection _direction;

        /// <summary>
        /// Default order is Type ascending.
        /// </summary>
        public LogComparer() : this("Type", ListSortDirection.Ascending) { }

        public LogComparer(string property) : this(property, ListSortDirection.Ascending) { }

        public LogComparer(string property, ListSortDirection direction)
        {
            _property = property;
            _direction = direction;
        }

        public override int Compare(Log item1, Log item2)
        {
            var value = CompareValues(item1, item2);
            // Negating flips every rule, so in descending order null items and missing values move
            // to the end.
            if (_direction != ListSortDirection.Ascending)
                value *= -1;

            return value;
        }

        private int CompareValues(Log item1, Log item2)
        {
            if (item1 == null && item2 == null)
                return 0;

            if (item1 == null && item2 != null)
                return -1;

            if (item1 != null && item2 == null)
                return 1;

            if (string.IsNullOrEmpty(_property))
                return 0;

            // GetProperty matches the public name case-sensitively, so "type" finds nothing on
            // either item and every pair ties.
            var compareMember1 = item1.GetType().GetProperty(_property);
            var compareMember2 = item2.GetType().GetProperty(_property);
            
            if (compareMember1 == null && compareMember2 == null)
                return 0;

            if (compareMember1 == null && compareMember2 != null)
                return -1;

            if (compareMember1 != null && compareMember2 == null)
                return 1;

            var value1 = compareMember1.GetValue(item1, null);
            var value2 = compareMember2.GetValue(item2, null);

            if (value1 == null && value2 == null)
                return 0;

            if (value1 == null && value2 != null)
                return -1;

            if (value1 != null && value2 == null)
                return 1;

            switch (_property)
            {
                case "Unit":
                    return item1.Unit.CompareTo(item2.Unit);

                case "Type":
                    return item1.Type.CompareTo(item2.Type);
            }

            // Other property names reach here once both values are non-null, so they only sort
            // nulls ahead of set values.
            return 0;
        }
    }
}
