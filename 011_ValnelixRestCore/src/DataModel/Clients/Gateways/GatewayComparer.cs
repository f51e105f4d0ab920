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
        /// The property name is matched exactly, including case, against the names listed in
        /// Compare.
        /// </summary>
        private string _property;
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

        /// <summary>
        /// A null item, an empty property or an unknown property name compares equal, so those
        /// items keep no defined order instead of throwing.
        /// </summary>
        public override int Compare(Gateway item1, Gateway item2)
        {
            if (item1 == null || item2 == null) { return 0; }
            if (string.IsNullOrEmpty(_property)) { return 0; }

            if (_direction == ListSortDirection.Ascending)
            {
                switch (_property)
                {
                    case "Id":
                        return item1.Id.CompareTo(item2.Id);
                    case "CreatedDate":
                        // Throws when either CreatedDate has no value.
                        return item1.CreatedDate.Value.CompareTo(item2.CreatedDate.Value);
                    case "ShortId":
                        return item1.ShortId.CompareTo(item2.ShortId);
                    case "VendorName":
                        // A null string property on item1 throws here, while a null on item2 sorts
                        // first.
                        return item1.VendorName.CompareTo(item2.VendorName);
                    case "VendorModel":
                        return item1.VendorModel.CompareTo(item2.VendorModel);
                    case "HardwareVersion":
                        return item1.HardwareVersion.CompareTo(item2.HardwareVersion);
                    case "FirmwareVersion":
                        return item1.FirmwareVersion.CompareTo(item2.FirmwareVersion);

                }
            }
            // Same cases with the operands swapped, which reverses the order.
            if (_direction == ListSortDirection.Descending)
            {
                switch (_property)
                {
                    case "Id":
                        return item2.Id.CompareTo(item1.Id);
                    case "CreatedDate":
                        return item2.CreatedDate.Value.CompareTo(item1.CreatedDate.Value);
                    case "ShortId":
                        return item2.ShortId.CompareTo(item1.ShortId);
                    case "VendorName":
                        return item2.VendorName.CompareTo(item1.VendorName);
                    case "VendorModel":
                        return item2.VendorModel.CompareTo(item1.VendorModel);
                    case "HardwareVersion":
                        return item2.HardwareVersion.CompareTo(item1.HardwareVersion);
                    case "FirmwareVersion":
                        return item2.FirmwareVersion.CompareTo(item1.FirmwareVersion);

                }
            }

            // Reached for any property name not listed above, and for a direction that is neither
            // ascending nor descending.
            return 0;
        }
    }
}
