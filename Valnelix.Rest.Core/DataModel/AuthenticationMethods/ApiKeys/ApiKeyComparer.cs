#region Usings

using System;
using System.Collections.Generic;
using System.ComponentModel;
using Valnelix.Rest.Core.DataModel.Clients;
using Valnelix.Rest.Core.Helpers;
using Valnelix.Rest.Core.ValnelixEventArgs;

#endregion

namespace Valnelix.Rest.Core.DataModel.AuthenticationMethods.ApiKeys
{
    /// <summary>
    /// Sort a collection of ApiKeys given a property.
    /// </summary>
    public class ApiKeyComparer : Comparer<ApiKey>
    {
        private string _property;
        private ListSortDirection _direction;

        /// <summary>
        /// Initializes a new instance of ApiKeyComparer.
        /// </summary>
        public ApiKeyComparer()
            : this("Id", ListSortDirection.Ascending)
        {}

        /// <summary>
        /// Initializes a new instance of ApiKeyComparer.
        /// </summary>
        /// <param name="property">Name of the property.</param>
        public ApiKeyComparer(string property)
            : this(property, ListSortDirection.Ascending)
        { }

        /// <summary>
        /// Initializes a new instance of ApiKeyComparer.
        /// </summary>
        /// <param name="property">Name of the property.</param>
        /// <param name="direction">Sort direction(Ascending/Descending).</param>
        public ApiKeyComparer(string property, ListSortDirection direction)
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
        public override int Compare(ApiKey item1, ApiKey item2)
        {
            // A null on either side counts as equal, so null items are not grouped at either end
            // of a sorted list.
            if (item1 == null || item2 == null)
                return 0;

            // With no property name, every pair is equal and a sort leaves the order to the sort
            // algorithm.
            if (string.IsNullOrEmpty(_property))
                return 0;

            // Property names are matched case-sensitively against the switch labels; an unmatched
            // name falls through to 0.
            if (_direction == ListSortDirection.Ascending)
            {
                switch (_property)
                {
                    // The parameterless constructor uses "Id" as its default property.
                    case "Id":
                        return item1.Id.CompareTo(item2.Id);
                    case "CreatedDate":
                        // .Value throws InvalidOperationException if either CreatedDate is null.
                        return item1.CreatedDate.Value.CompareTo(item2.CreatedDate.Value);
                    case "ValidFrom":
                        return item1.ValidFrom.CompareTo(item2.ValidFrom);
                    case "ValidTo":
                        return item1.ValidTo.CompareTo(item2.ValidTo);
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
                        // .Value throws InvalidOperationException if either CreatedDate is null.
                        return item2.CreatedDate.Value.CompareTo(item1.CreatedDate.Value);
                    case "ValidFrom":
                        return item2.ValidFrom.CompareTo(item1.ValidFrom);
                    case "ValidTo":
                        return item2.ValidTo.CompareTo(item1.ValidTo);
                }
            }

            // Reached for unknown property names or a direction other than Ascending or
            // Descending.
            return 0;
        }
    }
}
