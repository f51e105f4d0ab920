/*
 * Orders User objects by one property named in a string, ascending or descending, wherever a
 * Comparer<User> is accepted, such as List.Sort. The property and direction are fixed at
 * construction, and Compare switches on the name on every call. Any case it does not handle yields
 * 0, which treats the pair as equal.
 */
using Valnelix.Rest.Core.DataModel.DirectObjects.Users;
using System.ComponentModel;
using System.Collections.Generic;
using System;           

namespace Valnelix.Rest.Core.DataModel.DirectObjects.Users
{
    public class UserComparer : Comparer<User>
    {
        private string _property;
        private ListSortDirection _direction;

        /// <summary>
        /// With no arguments, users sort by Name in ascending order.
        /// </summary>
        public UserComparer()
            : this("Name", ListSortDirection.Ascending)
        {
        }

        public UserComparer(string property)
            : this(property, ListSortDirection.Ascending)
        {
        }

        public UserComparer(string property, ListSortDirection direction)
        {
            _property = property;
            _direction = direction;
        }

        public override int Compare(User item1, User item2)
        {
            // A null user or an empty property name makes the pair compare equal rather than
            // throw, so null entries get no fixed position in the sort.
            if ((item1 == null) || (item2 == null)) return 0;
            if (string.IsNullOrEmpty(_property)) return 0;

            if (_direction == ListSortDirection.Ascending)
            {
                // Names match case-sensitively, so "name" matches no case and falls through to the
                // final 0.
                switch (_property)
                {
                    case "Id":
                        // Ids 3 and 5 give a negative result here, so 3 sorts first.
                        return (item1.Id.CompareTo(item2.Id));
                    case "CreatedDate":
                        // CreatedDate and ModifiedDate use .Value and throw InvalidOperationException when
                        // either date is null; a null DeletedDate sorts before any date. Name and Description throw when the left-hand
                        // operand's value is null.
                        return (item1.CreatedDate.Value.CompareTo(item2.CreatedDate.Value));
                    case "ModifiedDate":
                        return (item1.ModifiedDate.Value.CompareTo(item2.ModifiedDate.Value));
                    case "DeletedDate":
                        return (Nullable.Compare(item1.DeletedDate, item2.DeletedDate));
                    case "Name":
                        return (item1.Name.CompareTo(item2.Name));
                    case "Description":
                        return (item1.Description.CompareTo(item2.Description));
                }
            }
            else if (_direction == ListSortDirection.Descending)
            {
                // Descending swaps the operands instead of negating the result, so Ids 3 and 5 now
                // give a positive result and 5 sorts first.
                switch (_property)
                {
                    case "Id":
                        return (item2.Id.CompareTo(item1.Id));
                    case "CreatedDate":
                        return (item2.CreatedDate.Value.CompareTo(item1.CreatedDate.Value));
                    case "ModifiedDate":
                        return (item2.ModifiedDate.Value.CompareTo(item1.ModifiedDate.Value));
                    case "DeletedDate":
                        return (Nullable.Compare(item2.DeletedDate, item1.DeletedDate));
                    case "Name":
                        return (item2.Name.CompareTo(item1.Name));
                    case "Description":
                        return (item2.Description.CompareTo(item1.Description));
                }
            }
            // Reached for an unknown property name or for a direction value other than the two
            // handled above.
            return 0;
        }
    }
}
