#region Usings

using System;
using System.Collections.Generic;
using System.ComponentModel;
using Valnelix.Rest.Core.DataModel.Clients;
using Valnelix.Rest.Core.Helpers;
using Valnelix.Rest.Core.ValnelixEventArgs;

#endregion

namespace Valnelix.Rest.Core.DataModel.Clients.ThirdParties
{
    /// <summary>
    /// Sort a collection of ThirdParties given a property.
    /// </summary>
    public class ThirdPartyComparer : Comparer<ThirdParty>
    {
        private string _property;
        private ListSortDirection _direction;

        /// <summary>
        /// Initializes a new instance of ThirdPartyComparer.
        /// </summary>
        public ThirdPartyComparer()
            : this("Id", ListSortDirection.Ascending)
        {}

        /// <summary>
        /// Initializes a new instance of ThirdPartyComparer.
        /// </summary>
        /// <param name="property">Name of the property.</param>
        public ThirdPartyComparer(string property)
            : this(property, ListSortDirection.Ascending)
        { }

        /// <summary>
        /// Initializes a new instance of ThirdPartyComparer.
        /// </summary>
        /// <param name="property">Name of the property.</param>
        /// <param name="direction">Sort direction(Ascending/Descending).</param>
        public ThirdPartyComparer(string property, ListSortDirection direction)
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
        public override int Compare(ThirdParty item1, ThirdParty item2)
        {
            // A null on either side counts as equal, so null items are not grouped at either end
            // of a sorted list.
            if (item1 == null || item2 == null)
                return 0;

            // With no property name, every pair is equal and the order is left to the sort
            // algorithm.
            if (string.IsNullOrEmpty(_property))
                return 0;

            // The parameterless comparer sorts by "Id".
            if (_direction == ListSortDirection.Ascending)
            {
                switch (_property)
                {
                    case "Id":
                        return item1.Id.CompareTo(item2.Id);
                    case "CreatedDate":
                        // .Value throws InvalidOperationException if either CreatedDate is null.
                        return item1.CreatedDate.Value.CompareTo(item2.CreatedDate.Value);
                }
            }
            else if (_direction == ListSortDirection.Descending)
            {
                // Descending swaps the operands rather than negating the result.
                switch (_property)
                {
                    case "Id":
                        return item2.Id.CompareTo(item1.Id);
                    case "CreatedDate":
                        return item2.CreatedDate.Value.CompareTo(item1.CreatedDate.Value);
                }
            }

            // Reached for unknown property names or an unrecognized direction.
            return 0;
        }
    }
}
