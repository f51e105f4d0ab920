/*
 * Orders PointLog items by the property named at construction, defaulting to Type ascending.
 * Compare takes the raw result from CompareValues and negates it for any direction other than
 * Ascending, so the placement of nulls flips as well.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace Valnelix.Rest.Core.DataModel.Logs.PointLogs
{
    public class PointLogComparer : Comparer<PointLog>
    {
        private string _property;
        private ListSortDirection _direction;

        public PointLogComparer()
            : this("Type", ListSortDirection.Ascending)
        {
        }

        public PointLogComparer(string property)
            : this(property, ListSortDirection.Ascending)
        {
        }

        public PointLogComparer(string property, ListSortDirection direction)
        {
            _property = property;
            _direction = direction;
        }

        public override int Compare(PointLog item1, PointLog item2)
        {
            int result = CompareValues(item1, item2);
            if (_direction != ListSortDirection.Ascending)
            {
                return result * -1;
            }
            return result;
        }

        /// <summary>
        /// Checks in stages, each stage placing the null or missing side first: null items, then
        /// whether the runtime type has a public property of that name (found by reflection), then
        /// that property's value. Only Unit and Type reach a real comparison. Any other existing
        /// property gives 0, as does a null or empty name. Example: a null item against a non-null
        /// one gives -1, which Compare turns into 1 for Descending.
        /// </summary>
        private int CompareValues(PointLog item1, PointLog item2)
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
            PropertyInfo p1 = item1.GetType().GetProperty(_property);
            PropertyInfo p2 = item2.GetType().GetProperty(_property);
            if (p1 == null && p2 == null)
            {
                return 0;
            }
            if (p1 == null && p2 != null)
            {
                return -1;
            }
            if (p1 != null && p2 == null)
            {
                return 1;
            }
            object val1 = p1.GetValue(item1, null);
            object val2 = p2.GetValue(item2, null);
            if (val1 == null && val2 == null)
            {
                 return 0;
            }
            if (val1 == null && val2 != null)
            {
                return -1;
            }
            if (val1 != null && val2 == null)
            {
                return 1;
            }
            // Unit and Type are read directly from the items rather than through val1 and val2.
            switch (_property)
            {
                case "Unit":
                    return item1.Unit.CompareTo(item2.Unit);
                case "Type":
                    return item1.Type.CompareTo(item2.Type);
                default:
                    break;
            }
            return 0;
        }
    }
}
