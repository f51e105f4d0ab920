using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.DirectObjects.Roles
{
	/// <summary>
	/// Custom sorting routine for <see cref="Role"/> instances used in <see cref="RoleCollection"/>
	/// </summary>
	public class RoleComparer : Comparer<Role>
	{
		private string _property;
		private ListSortDirection _direction;

		/// <summary>
		/// Create a comparer that sorts on the <code>Name</code> field in an ascending sort direction
		/// </summary>
		/// <remarks>Default constructor, sorts on the <code>Name</code> field</remarks>
		public RoleComparer()
			: this("Name", ListSortDirection.Ascending)
		{
		}

		/// <summary>
		/// Create a comparer that sorts on the give field in an ascending sort direction
		/// </summary>
		/// <param name="property"></param>
		public RoleComparer(string property)
			: this(property, ListSortDirection.Ascending)
		{
		}

		/// <summary>
		/// Create a comparer that sorts on the give field in the given sort direction
		/// </summary>
		/// <param name="property"></param>
		/// <param name="direction"></param>
		public RoleComparer(string property, ListSortDirection direction)
		{
			_property = property;
			_direction = direction;
		}

		/// <summary>
		/// Compares to instances
		/// </summary>
		/// <param name="item1"></param>
		/// <param name="item2"></param>
		/// <returns><code>-1</code> when <code>item1</code> is smaller than <code>item2</code>, <code>0</code> when both instances are equal, and <code>1</code> when <code>item1</code> is larger than <code>item2</code></returns>
		public override int Compare(Role item1, Role item2)
		{
			// A null item on either side compares equal to any other item.
			if (item1 == null || item2 == null)
			{
				return 0;
			}
			else if (string.IsNullOrEmpty(_property))
			{
				return 0;
			}
			else
			{
				if (_direction == ListSortDirection.Ascending)
				{
					// Name and Description call CompareTo on item1's value, so that value must not
					// be null.
					switch (_property)
					{
						case "Id":
							return item1.Id.CompareTo(item2.Id);
						case "Name":
							return item1.Name.CompareTo(item2.Name);
						case "Description":
							return item1.Description.CompareTo(item2.Description);
					}
				}
				else if (_direction == ListSortDirection.Descending)
				{
					// Descending swaps the operands instead of negating, so here item2's Name or
					// Description must not be null.
					switch (_property)
					{
						case "Id":
							return item2.Id.CompareTo(item1.Id);
						case "Name":
							return item2.Name.CompareTo(item1.Name);
						case "Description":
							return item2.Description.CompareTo(item1.Description);
					}
				}

				// Property names other than Id, Name and Description, and any other direction
				// value, compare as equal.
				return 0;
			}
		}
	}
}
