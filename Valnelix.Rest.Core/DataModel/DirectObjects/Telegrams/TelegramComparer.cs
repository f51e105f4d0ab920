#region Usings

using System;
using System.Collections.Generic;
using System.ComponentModel;
using Valnelix.Rest.Core.DataModel.Clients;
using Valnelix.Rest.Core.Helpers;
using Valnelix.Rest.Core.ValnelixEventArgs;
using Valnelix.Rest.Core.ValnelixEventArgs.Telegrams;

#endregion
namespace Valnelix.Rest.Core.DataModel.DirectObjects.Telegrams
{
    /// <summary>
    /// Sort a collection of Telegrams given a property.
    /// </summary>
    public class TelegramComparer : Comparer<Telegram>
    {
        private string _property;
        private ListSortDirection _direction;

        /// <summary>
        /// Initializes a new instance of TelegramComparer.
        /// </summary>
        public TelegramComparer()
            : this("LogDate", ListSortDirection.Ascending)
        { }

        /// <summary>
        /// Initializes a new instance of TelegramComparer.
        /// </summary>
        /// <param name="property">Name of the property.</param>
        public TelegramComparer(string property)
            : this(property, ListSortDirection.Ascending)
        { }

        /// <summary>
        /// Initializes a new instance of TelegramComparer.
        /// </summary>
        /// <param name="property">Name of the property.</param>
        /// <param name="direction">Sort direction(Ascending/Descending).</param>
        public TelegramComparer(string property, ListSortDirection direction)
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
        public override int Compare(Telegram item1, Telegram item2)
        {
            // A null on either side counts as equal, so null items are not grouped at either end
            // of a sorted list.
            if (item1 == null || item2 == null)
                return 0;

            // With no property name, every pair is equal and the order is left to the sort
            // algorithm.
            if (string.IsNullOrEmpty(_property))
                return 0;

            // The default property "LogDate" does match a case below, unlike the ApiKey and
            // ThirdParty comparers.
            if (_direction == ListSortDirection.Ascending)
            {
                switch (_property)
                {
                    case "LogDate":
                        return item1.LogDate.CompareTo(item2.LogDate);
                    case "RawData":
                        // Calling CompareTo on a null RawData on the left side throws
                        // NullReferenceException.
                        return item1.RawData.CompareTo(item2.RawData);
                }
            }
            else if (_direction == ListSortDirection.Descending)
            {
                // Descending swaps the operands, so a null check now applies to item2's values.
                switch (_property)
                {
                    case "LogDate":
                        return item2.LogDate.CompareTo(item1.LogDate);
                    case "RawData":
                        return item2.RawData.CompareTo(item1.RawData);
                }
            }

            // Reached for unknown property names or an unrecognized direction.
            return 0;
        }
    }
}
