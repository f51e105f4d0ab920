using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.DirectObjects.Modules
{
	/// <summary>
	/// Custom sorting routine for <see cref="Module"/> instances used in <see cref="ModuleCollection"/>
	/// </summary>
	public class ModuleComparer : Comparer<Module>
	{
		/// <summary>
		/// Fixed per instance. The property name must match a case label exactly, including case.
		/// </summary>
		private string _property;
		private ListSortDirection _direction;

		/// <summary>
		/// Create a comparer that sorts on the <code>Name</code> field in an ascending sort direction
		/// </summary>
		/// <remarks>Default constructor, sorts on the <code>Name</code> field</remarks>
		public ModuleComparer()
			: this("Name", ListSortDirection.Ascending)
		{
		}

		/// <summary>
		/// Create a comparer that sorts on the give field in an ascending sort direction
		/// </summary>
		/// <param name="property"></param>
		public ModuleComparer(string property)
			: this(property, ListSortDirection.Ascending)
		{
		}

		/// <summary>
		/// Create a comparer that sorts on the give field in the given sort direction
		/// </summary>
		/// <param name="property"></param>
		/// <param name="direction"></param>
		public ModuleComparer(string property, ListSortDirection direction)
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
		public override int Compare(Module item1, Module item2)
		{
			// A null item, or an empty property name, compares equal to everything.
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
					// The created and modified cases read .Value, and the Name case calls
					// CompareTo on item1's value, so both items need those fields set.
					switch (_property)
					{
						case "Id":
							return item1.Id.CompareTo(item2.Id);
						case "CreatedDate":
							return item1.CreatedDate.Value.CompareTo(item2.CreatedDate.Value);
						case "ModifiedDate":
							return item1.ModifiedDate.Value.CompareTo(item2.ModifiedDate.Value);
						case "DeletedDate":
							return Nullable.Compare(item1.DeletedDate, item2.DeletedDate);
						case "Name":
							return item1.Name.CompareTo(item2.Name);
						case "VendorName":
							return string.Compare(item1.VendorName, item2.VendorName);
						case "VendorModel":
							return string.Compare(item1.VendorModel, item2.VendorModel);
						case "FirmwareVersion":
							return Nullable.Compare(item1.FirmwareVersion, item2.FirmwareVersion);
						case "HardwareVersion":
							return string.Compare(item1.HardwareVersion, item2.HardwareVersion);
					}
				}
				else if (_direction == ListSortDirection.Descending)
				{
					// Descending swaps the operands instead of negating, so the Name case needs
					// item2's value to be non-null.
					switch (_property)
					{
						case "Id":
							return item2.Id.CompareTo(item1.Id);
						case "CreatedDate":
							return item2.CreatedDate.Value.CompareTo(item1.CreatedDate.Value);
						case "ModifiedDate":
							return item2.ModifiedDate.Value.CompareTo(item1.ModifiedDate.Value);
						case "DeletedDate":
							return Nullable.Compare(item2.DeletedDate, item1.DeletedDate);
						case "Name":
							return item2.Name.CompareTo(item1.Name);
						case "VendorName":
							return string.Compare(item2.VendorName, item1.VendorName);
						case "VendorModel":
							return string.Compare(item2.VendorModel, item1.VendorModel);
						case "FirmwareVersion":
							return Nullable.Compare(item2.FirmwareVersion, item1.FirmwareVersion);
						case "HardwareVersion":
							return string.Compare(item2.HardwareVersion, item1.HardwareVersion);
					}
				}
				
				// Unlisted property names and direction values compare as equal.
				return 0;
			}
		}
	}
}
