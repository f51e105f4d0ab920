using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Valnelix.Rest.Core.DataModel.Clients.Apps
{
    /// <summary>
    /// Sorts apps by one named field; the default constructor sorts by "Name" ascending.
    /// </summary>
    public class AppComparer : Comparer<App>
    {
        string _property;
        ListSortDirection _direction;

        public AppComparer()
            : this("Name", ListSortDirection.Ascending)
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
            // A null on either side counts as equal, so nulls stay wherever the sort leaves them.
            if (item1 == null || item2 == null)
            {
                return 0;
            }

            if (string.IsNullOrEmpty(_property))
            {
                return 0;
            }

            // Descending swaps the operands rather than negating the result.
            if (_direction == ListSortDirection.Ascending)
            {
                switch (_property)
                {
                    case "Id":
                        return item1.Id.CompareTo(item2.Id);

                    case "CreatedDate":
                        // Calls Value on CreatedDate, so an app without a date throws here instead
                        // of comparing.
                        return item1.CreatedDate.Value.CompareTo(item2.CreatedDate.Value);

                    case "HostDevice":
                        return item1.HostDevice.CompareTo(item2.HostDevice);

                    case "HostOS":
                        return item1.HostOS.CompareTo(item2.HostOS);

                    case "Version":
                        return item1.Version.CompareTo(item2.Version);
                }
            }
            else if (_direction == ListSortDirection.Descending)
            {
                switch (_property)
                {
                    case "Id":
                        return item2.Id.CompareTo(item1.Id);

                    case "CreatedDate":
                        return item2.CreatedDate.Value.CompareTo(item1.CreatedDate.Value);

                    case "HostDevice":
                        return item2.HostDevice.CompareTo(item1.HostDevice);

                    case "HostOS":
                        return item2.HostOS.CompareTo(item1.HostOS);

                    case "Version":
                        return item2.Version.CompareTo(item1.Version);
                }
            }

            // "Name", any unknown field name and any other direction all end up here and treat
            // every pair as equal, leaving the order unsorted.
            return 0;
        }
    }
}
