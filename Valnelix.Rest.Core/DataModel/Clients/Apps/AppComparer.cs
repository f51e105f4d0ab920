/*
 * Orders App objects by one field chosen by name and by a sort direction, for use wherever a
 * Comparer<App> is accepted, such as List.Sort. Each constructor chains down to the two-argument
 * one, which stores both values. Compare first checks for a null app and an empty field name, then
 * switches on the name. For descending order it swaps the operands.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Valnelix.Rest.Core.DataModel.Clients.Apps
{
    /// <summary>
    /// Sorts apps by one named field; the default constructor sorts by "Id" ascending.
    /// </summary>
    public class AppComparer : Comparer<App>
    {
        /// <summary>
        /// Matched case-sensitively against the switch labels below, so "id" rather than "Id" falls
        /// through to the final return and sorts nothing.
        /// </summary>
        string _property;
        ListSortDirection _direction;

        public AppComparer()
            : this("Id", ListSortDirection.Ascending)
        {
            // no-op
        }

        public AppComparer(string property)
            : this(property, ListSortDirection.Ascending)
        {
            // no-op
        }

        public AppComparer(string property, ListSortDirection direction)
        {
            _property = property;
            _direction = direction;
        }

        public override int Compare(App item1, App item2)
        {
            // A null app on either side counts as equal to the other item rather than throwing.
            if (item1 == null || item2 == null)
            {
                return 0;
            }

            if (string.IsNullOrEmpty(_property))
            {
                return 0;
            }

            if (_direction == ListSortDirection.Ascending)
            {
                switch (_property)
                {
                    case "Id":
                        return item1.Id.CompareTo(item2.Id);

                    case "CreatedDate":
                        return item1.CreatedDate.Value.CompareTo(item2.CreatedDate.Value);

                    case "HostDevice":
                        // string.Compare here uses the current culture and is case-sensitive; a
                        // null string sorts before any non-null one.
                        return string.Compare(item1.HostDevice, item2.HostDevice);

                    case "HostOS":
                        return string.Compare(item1.HostOS, item2.HostOS);

                    case "Version":
                        // Versions compare as text, not as numbers: "1.10" sorts before "1.9"
                        // because '1' precedes '9'.
                        return string.Compare(item1.Version, item2.Version);
                }
            }
            else if (_direction == ListSortDirection.Descending)
            {
                switch (_property)
                {
                    case "Id":
                        // Descending order swaps the operands instead of negating the result.
                        return item2.Id.CompareTo(item1.Id);

                    case "CreatedDate":
                        return item2.CreatedDate.Value.CompareTo(item1.CreatedDate.Value);

                    case "HostDevice":
                        return string.Compare(item2.HostDevice, item1.HostDevice);

                    case "HostOS":
                        return string.Compare(item2.HostOS, item1.HostOS);

                    case "Version":
                        return string.Compare(item2.Version, item1.Version);
                }
            }

            // Any unknown field name and any other direction end up here and treat
            // every pair as equal, leaving the order unsorted.
            return 0;
        }
    }
}
