/*
 * Orders Gateway objects by one property, picked by name, in the direction set at construction, so
 * an instance can be handed to a sort. Compare switches on the stored property name. For
 * descending order it swaps the two operands rather than negating the result. A null gateway, an
 * empty property name or a name not among the switch labels makes the pair compare as equal, so
 * such pairs keep no defined order between them.
 */
namespace Valnelix.Rest.Core.DataModel.Clients.Gateways
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.ComponentModel;
    using global::System.Linq;
    using global::System.Text;
    using global::System.Threading.Tasks;

    /// <summary>
    /// The <b>GatewayComparer</b>
    /// </summary>
    public class GatewayComparer :Comparer<Gateway>
    {
        /// <summary>
        /// Matched case-sensitively against the switch labels, so "name" in lower case matches
        /// nothing and every pair compares as equal.
        /// </summary>
        private string _property;
        /// <summary>
        /// Only Ascending and Descending are handled; any other value falls through to the final
        /// return of 0.
        /// </summary>
        private ListSortDirection _direction;

        /// <summary>
        /// Initializes a new instance of the GatewayComparer class.
        /// </summary>
        public GatewayComparer()
            : this("Name", ListSortDirection.Ascending)
        {
        }

        /// <summary>
        /// Initializes a new instance of the GatewayComparer class.
        /// </summary>
        public GatewayComparer(string property)
            : this(property, ListSortDirection.Ascending)
        {
        }

        /// <summary>
        /// Initializes a new instance of the GatewayComparer class.
        /// </summary>
        public GatewayComparer(string property, ListSortDirection direction)
        {
            _property = property;
            _direction = direction;
        }

        public override int Compare(Gateway item1, Gateway item2)
        {
            // A null on either side reports the pair as equal instead of placing nulls first or
            // last.
            if (item1 == null || item2 == null) { return 0; }
            if (string.IsNullOrEmpty(_property)) { return 0; }

            if (_direction == ListSortDirection.Ascending)
            {
                switch (_property)
                {
                    case "Id":
                        return item1.Id.CompareTo(item2.Id);
                    case "CreatedDate":
                        return item1.CreatedDate.Value.CompareTo(item2.CreatedDate.Value);
                    case "Name":
                        // string.Compare with two arguments is culture-sensitive and
                        // case-sensitive, so the resulting order can differ with the thread's
                        // current culture.
                        return string.Compare(item1.Name, item2.Name);
                    case "ShortId":
                        return string.Compare(item1.ShortId, item2.ShortId);
                    case "VendorName":
                        // A null string property sorts
                        // first.
                        return string.Compare(item1.VendorName, item2.VendorName);
                    case "VendorModel":
                        return string.Compare(item1.VendorModel, item2.VendorModel);
                    case "HardwareVersion":
                        return string.Compare(item1.HardwareVersion, item2.HardwareVersion);
                    case "FirmwareVersion":
                        // Comparer<object>.Default uses the runtime type's IComparable, so two
                        // non-null values whose type does not implement it throw
                        // ArgumentException; a null sorts before any value.
                        return Comparer<object>.Default.Compare(item1.FirmwareVersion, item2.FirmwareVersion);

                }
            }
            // Repeats the ascending switch with item1 and item2 swapped: for Ids 3 and 5 it
            // evaluates 5.CompareTo(3), a positive result, so the gateway with Id 3 sorts after
            // the one with Id 5.
            if (_direction == ListSortDirection.Descending)
            {
                switch (_property)
                {
                    case "Id":
                        return item2.Id.CompareTo(item1.Id);
                    case "CreatedDate":
                        return item2.CreatedDate.Value.CompareTo(item1.CreatedDate.Value);
                    case "Name":
                        return string.Compare(item2.Name, item1.Name);
                    case "ShortId":
                        return string.Compare(item2.ShortId, item1.ShortId);
                    case "VendorName":
                        return string.Compare(item2.VendorName, item1.VendorName);
                    case "VendorModel":
                        return string.Compare(item2.VendorModel, item1.VendorModel);
                    case "HardwareVersion":
                        return string.Compare(item2.HardwareVersion, item1.HardwareVersion);
                    case "FirmwareVersion":
                        return Comparer<object>.Default.Compare(item2.FirmwareVersion, item1.FirmwareVersion);

                }
            }

            // Reached for an empty or unmatched property name, or a direction other than the two
            // handled.
            return 0;
        }
    }
}
