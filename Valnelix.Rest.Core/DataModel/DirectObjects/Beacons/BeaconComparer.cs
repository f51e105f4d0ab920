/*
 * Sorts Beacon objects by one named property, in a direction fixed at construction. The first two
 * constructors chain into the third, so the parameterless one sorts by ServerTimeStamp, ascending.
 * Compare chooses the property through a string switch. The descending switch repeats the
 * ascending one with the operands swapped, so a property added to one switch must be added to the
 * other.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.ComponentModel;
using Valnelix.Rest.Core.DataModel.Clients;
using Valnelix.Rest.Core.Helpers;
using Valnelix.Rest.Core.ValnelixEventArgs;

#endregion
namespace Valnelix.Rest.Core.DataModel.DirectObjects.Beacons
{
    /// <summary>
    /// Sort a collection of Beacons given a property.
    /// </summary>
    public class BeaconComparer : Comparer<Beacon>
    {
        /// <summary>
        /// Matched case-sensitively against the case labels; a name that is not listed makes every
        /// pair compare equal.
        /// </summary>
        private string _property;
        private ListSortDirection _direction;

        /// <summary>
        /// Initializes a new instance of BeaconComparer.
        /// </summary>
        public BeaconComparer()
            : this("ServerTimeStamp", ListSortDirection.Ascending)
        { }

        /// <summary>
        /// Initializes a new instance of BeaconComparer.
        /// </summary>
        /// <param name="property">Name of the property.</param>
        public BeaconComparer(string property)
            : this(property, ListSortDirection.Ascending)
        { }

        /// <summary>
        /// Initializes a new instance of BeaconComparer.
        /// </summary>
        /// <param name="property">Name of the property.</param>
        /// <param name="direction">Sort direction(Ascending/Descending).</param>
        public BeaconComparer(string property, ListSortDirection direction)
        {
            _property = property;
            _direction = direction;
        }

        /// <summary>
        /// Compares the specified items.
        /// </summary>
        /// <param name="item1">Item1.</param>
        /// <param name="item2">Item2.</param>
        /// <returns></returns>
        public override int Compare(Beacon item1, Beacon item2)
        {
            // A null on either side reports equality, so nulls are not moved to either end of a
            // sort.
            if (item1 == null || item2 == null)
                return 0;

            // With a null or empty property name, every pair compares equal and this comparer
            // imposes no order.
            if (string.IsNullOrEmpty(_property))
                return 0;

            // A direction value other than Ascending or Descending falls through both branches to
            // the final zero.
            if (_direction == ListSortDirection.Ascending)
            {
                switch (_property)
                {
                    case "ServerTimeStamp":
                        return item1.ServerTimeStamp.CompareTo(item2.ServerTimeStamp);
                    case "Product":
                        return item1.Product.CompareTo(item2.Product);
                    case "Version":
                        // The default object comparer puts a null before any non-null value, but
                        // needs the values to be comparable when both are set.
                        return Comparer<object>.Default.Compare(item1.Version, item2.Version);
                    case "LanIP":
                        return item1.LanIP.ToString().CompareTo(item2.LanIP.ToString());
                    case "WifiIP":
                        return item1.WifiIP.ToString().CompareTo(item2.WifiIP.ToString());
                    case "TimeStamp":
                        return item1.TimeStamp.CompareTo(item2.TimeStamp);
                    case "RestRoot":
                        return item1.RestRoot.CompareTo(item2.RestRoot);
                    case "PreferedIP":
                        return item1.PreferedIP.ToString().CompareTo(item2.PreferedIP.ToString());
                }
            }
            else if (_direction == ListSortDirection.Descending)
            {
                switch (_property)
                {
                    case "ServerTimeStamp":
                        // Each descending case is its ascending case with item1 and item2
                        // exchanged, which flips the sign of the result.
                        return item2.ServerTimeStamp.CompareTo(item1.ServerTimeStamp);
                    case "Product":
                        return item2.Product.CompareTo(item1.Product);
                    case "Version":
                        return Comparer<object>.Default.Compare(item2.Version, item1.Version);
                    case "LanIP":
                        return item2.LanIP.ToString().CompareTo(item1.LanIP.ToString());
                    case "WifiIP":
                        return item2.WifiIP.ToString().CompareTo(item1.WifiIP.ToString());
                    case "TimeStamp":
                        return item2.TimeStamp.CompareTo(item1.TimeStamp);
                    case "RestRoot":
                        return item2.RestRoot.CompareTo(item1.RestRoot);
                    case "PreferedIP":
                        return item2.PreferedIP.ToString().CompareTo(item1.PreferedIP.ToString());
                }
            }

            // Reached for a property name with no matching case or a direction that matched
            // neither branch.
            return 0;
        }
    }
}
