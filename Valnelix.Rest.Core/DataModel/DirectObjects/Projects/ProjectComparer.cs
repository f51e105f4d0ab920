/*
 * Orders Project objects by one property named at construction, ascending or descending, through
 * Comparer<Project>. Compare checks for nulls and the property name, then switches on direction
 * and property. The descending branch repeats each case with the operands swapped.
 */
namespace Valnelix.Rest.Core.DataModel.DirectObjects.Projects
{
    using global::System.Collections.Generic;
    using global::System.ComponentModel;
    using DirectObjects;

    public class ProjectComparer : Comparer<Project>
    {
        private string _property;
        private ListSortDirection _direction;

        /// <summary>
        /// Without arguments, projects sort by Name ascending; the one-argument form also sorts
        /// ascending.
        /// </summary>
        public ProjectComparer() : this("Name", ListSortDirection.Ascending) { }

        public ProjectComparer(string property) : this(property, ListSortDirection.Ascending) { }

        public ProjectComparer(string property, ListSortDirection direction)
        {
            _property = property;
            _direction = direction;
        }

        public override int Compare(Project item1, Project item2)
        {
            // If either item is null the result is 0, so nulls keep no fixed place in the sort.
            if (item1 == null || item2 == null)
                return 0;

            if (string.IsNullOrEmpty(_property))
                return 0;

            if (_direction == ListSortDirection.Ascending)
            {
                switch (_property)
                {
                    case "Id": return item1.Id.CompareTo(item2.Id);
                    // Value on a null created or modified date throws InvalidOperationException;
                    // a null deleted date sorts first.
                    case "CreatedDate": return item1.CreatedDate.Value.CompareTo(item2.CreatedDate.Value);
                    case "ModifiedDate": return item1.ModifiedDate.Value.CompareTo(item2.ModifiedDate.Value);
                    case "DeletedDate": return global::System.Nullable.Compare(item1.DeletedDate, item2.DeletedDate);
                    // String comparison follows the current culture; item1's Name or Description
                    // must not be null, while a null on item2 compares lower.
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
                    // Nullable.Compare with swapped operands puts a null DeletedDate after every
                    // date.
                    case "DeletedDate": return global::System.Nullable.Compare(item2.DeletedDate, item1.DeletedDate);
                    case "Name": return item2.Name.CompareTo(item1.Name);
                    case "Description": return item2.Description.CompareTo(item1.Description);
                }
            }

            // Unknown property names fall through to here and compare equal, leaving their order
            // to the sort algorithm.
            return 0;
        }
    }
}
