/*
 * Sorts License objects by one named property in a chosen direction, for List.Sort or any
 * Comparer<License> consumer. The constructors fix the property name and direction. Compare
 * switches on both and swaps the operands for descending order.
 */
namespace Valnelix.Rest.Core.DataModel.DirectObjects.Licenses
{
    using global::System.Collections.Generic;
    using global::System.ComponentModel;
    using DirectObjects;

    public class LicenseComparer : Comparer<License>
    {
        private string _property;
        private ListSortDirection _direction;

        /// <summary>
        /// With no arguments, licenses sort by Name ascending.
        /// </summary>
        public LicenseComparer() : this("Name", ListSortDirection.Ascending) { }

        public LicenseComparer(string property) : this(property, ListSortDirection.Ascending) { }

        public LicenseComparer(string property, ListSortDirection direction)
        {
            _property = property;
            _direction = direction;
        }

        public override int Compare(License item1, License item2)
        {
            // A null on either side, or an empty property name, makes the pair compare equal
            // rather than placing nulls first.
            if (item1 == null || item2 == null)
                return 0;

            if (string.IsNullOrEmpty(_property))
                return 0;

            if (_direction == ListSortDirection.Ascending)
            {
                switch (_property)
                {
                    case "Id": return item1.Id.CompareTo(item2.Id);
                    // Value on a null date throws InvalidOperationException, so sorting by a created or
                    // modified date needs it set on every item; a null DeletedDate sorts before any date.
                    case "CreatedDate": return item1.CreatedDate.Value.CompareTo(item2.CreatedDate.Value);
                    case "ModifiedDate": return item1.ModifiedDate.Value.CompareTo(item2.ModifiedDate.Value);
                    case "DeletedDate": return global::System.Nullable.Compare(item1.DeletedDate, item2.DeletedDate);
                    // Name and Description use string.CompareTo, which compares by the current
                    // culture; a null value on item1 throws NullReferenceException, while a null
                    // on item2 sorts first.
                    case "Name": return item1.Name.CompareTo(item2.Name);
                    case "Description": return item1.Description.CompareTo(item2.Description);
                }
            }
            else if (_direction == ListSortDirection.Descending)
            {
                switch (_property)
                {
                    case "Id": return item2.Id.CompareTo(item1.Id);
                    case "CreatedDate": return item2.CreatedDate.Value.CompareTo(item1.CreatedDate.Value);
                    case "ModifiedDate": return item2.ModifiedDate.Value.CompareTo(item1.ModifiedDate.Value);
                    // Swapped operands put licenses with a null DeletedDate last in descending
                    // order.
                    case "DeletedDate": return global::System.Nullable.Compare(item2.DeletedDate, item1.DeletedDate);
                    case "Name": return item2.Name.CompareTo(item1.Name);
                    case "Description": return item2.Description.CompareTo(item1.Description);
                }
            }

            // A property name outside the six cases, or a direction other than the two handled,
            // leaves the items equal.
            return 0;
        }
    }
}
