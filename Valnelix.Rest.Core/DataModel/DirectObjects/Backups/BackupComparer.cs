/*
 * Orders Backup objects by one named property in one direction, both fixed when the comparer is
 * built. Compare matches the exact property string and compares the two backups' values, swapping
 * the operands for descending order. A null or empty property name, an unmatched name or a null
 * item gives 0, so those pairs keep no defined order.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;

namespace Valnelix.Rest.Core.DataModel.DirectObjects.Backups
{
	public class BackupComparer : Comparer<Backup>
	{
		private string _property;
		private ListSortDirection _direction;

		/// <summary>
		/// Sorts by "Name" ascending by default.
		/// </summary>
		public BackupComparer() : this("Name", ListSortDirection.Ascending)
		{}

		public BackupComparer(string property) : this(property, ListSortDirection.Ascending)
		{}

		public BackupComparer(string property, ListSortDirection direction)
		{
			_property = property;
			_direction = direction;
		}

		public override int Compare(Backup item1, Backup item2)
		{
			// A null on either side counts as equal to anything, so null entries are not gathered
			// at either end.
			if (item1 == null || item2 == null)
			{
				return 0;
			}

			if (string.IsNullOrEmpty(_property))
			{
				return 0;
			}

			if (_direction == ListSortDirection.Ascending)
			{
				// Property names are matched case-sensitively, so "name" matches no case and every
				// pair compares as 0.
				switch (_property)
				{
					case "Id":
						return item1.Id.CompareTo(item2.Id);

					case "CreatedDate":
						// The created and modified cases call .Value, so a backup with no date set
						// throws when sorted on that date; no deleted date sorts first.
						return item1.CreatedDate.Value.CompareTo(item2.CreatedDate.Value);

					case "ModifiedDate":
						return item1.ModifiedDate.Value.CompareTo(item2.ModifiedDate.Value);

					case "DeletedDate":
						return Nullable.Compare(item1.DeletedDate, item2.DeletedDate);

					// string.Compare is culture-sensitive and places a null name before any
					// non-null name.
					case "Name":
						return string.Compare(item1.Name, item2.Name);

					case "FileSize":
						return item1.FileSize.CompareTo(item2.FileSize);

					case "Md5":
						return item1.Md5.CompareTo(item2.Md5);
				}
			}
			else
			{
				if (_direction == ListSortDirection.Descending)
				{
					// Descending swaps item1 and item2 instead of negating the result, so each
					// case mirrors its ascending twin.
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
							return string.Compare(item2.Name, item1.Name);

						case "FileSize":
							return item2.FileSize.CompareTo(item1.FileSize);

						case "Md5":
							return item2.Md5.CompareTo(item1.Md5);
					}
				}
			}

			// Default to no sorting
			return 0;
		}
	}
}
