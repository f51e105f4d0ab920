using System;
using Valnelix.Rest.Core.DataModel.DirectObjects.Composites.Groups;

namespace Valnelix.Rest.Core.ValnelixEventArgs.Groups
{
	/// <summary>
	/// Plain event data carrying a single group, with no error or cancellation state.
	/// </summary>
	public class GroupEventArgs : EventArgs
	{

		#region Public Properties

		/// <summary>
		/// Gets or sets the group.
		/// </summary>
		/// <value>
		/// The group.
		/// </value>
		public Group Group { get; internal set; }

		#endregion

		#region -- ctor --

		/// <summary>
		/// Initializes a new instance of the <see cref="Valnelix.Rest.Core.ValnelixEventArgs.Groups.GroupEventArgs"/> class.
		/// </summary>
		public GroupEventArgs() { }

		/// <summary>
		/// Initializes a new instance of the <see cref="Valnelix.Rest.Core.ValnelixEventArgs.Groups.GroupEventArgs"/> class.
		/// </summary>
		/// <param name="group">The group.</param>
		public GroupEventArgs(Group group) { Group = group; }

		#endregion

	}
}
