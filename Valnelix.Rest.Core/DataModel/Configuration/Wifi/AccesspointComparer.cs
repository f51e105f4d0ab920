/*
 * Orders AccessPoint items for sorting by one of two named properties, Ssid or Strength. The
 * property name and ListSortDirection are fixed at construction and read on each Compare call. The
 * parameterless and one-argument constructors default to Ssid and Ascending.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Valnelix.Rest.Core.DataModel.Configuration.Wifi
{
    public class AccesspointComparer : IComparer<AccessPoint>
    {
        private string _property;
        private ListSortDirection _direction;

        public AccesspointComparer()
            : this("Ssid", ListSortDirection.Ascending)
        {
        }

        public AccesspointComparer(string property)
            : this(property, ListSortDirection.Ascending)
        {
        }
            
        public AccesspointComparer(string property, ListSortDirection direction)
        {
            _property = property;
            _direction = direction;
        }

        /// <summary>
        /// With Ascending, the second item is compared against the first, so larger Ssid strings
        /// and higher SignalStrength values come first. Any other direction compares the first item
        /// against the second. Property names other than Ssid and Strength make every pair equal
        /// (0).
        /// </summary>
        public int Compare(AccessPoint item1, AccessPoint item2)
        {
            if (_direction == ListSortDirection.Ascending)
            {
                switch (_property)
                {
                    case "Ssid":
                        return item2.Ssid.CompareTo(item1.Ssid);
                    case "Strength":
                        int p2 = item2.SignalStrength.Value;
                        return p2.CompareTo(item1.SignalStrength.Value);
                    default:
                        break;
                }
            }
            else
            {
                switch (_property)
                {
                    case "Ssid":
                        return item1.Ssid.CompareTo(item2.Ssid);
                    case "Strength":
                        return item1.SignalStrength.Value.CompareTo(item2.SignalStrength.Value);
                    default:
                        break;
                }
            }
            return 0;
        }
    }
}
