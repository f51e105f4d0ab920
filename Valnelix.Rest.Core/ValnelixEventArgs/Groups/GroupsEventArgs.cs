/*
 * Defines completion data for asynchronous results of a group collection and of a single group.
 * Both pass error, cancellation and user state to the base class, and only this assembly can reset
 * the payload afterwards.
 */
using System;
using System.ComponentModel;
using Valnelix.Rest.Core.DataModel.DirectObjects.Composites.Groups;

namespace Valnelix.Rest.Core.ValnelixEventArgs.Groups
{
	public class GroupsReceivedEventArgs : AsyncCompletedEventArgs
	{
		public GroupCollection Groups { get; internal set; }

		/// <summary>
		/// The default reports an uncancelled result with no error and null Groups.
		/// </summary>
		public GroupsReceivedEventArgs() : base (null, false, null) { }

		public GroupsReceivedEventArgs(GroupCollection groups, Exception error = null, bool cancelled = false, object userState = null)
			: base(error, cancelled, userState)
		{
			Groups = groups;
		}
	}

	public class GroupReceivedEventArgs : AsyncCompletedEventArgs
	{
		public Group Group { get; internal set; }

		/// <summary>
		/// The default reports an uncancelled result with no error and a null Group.
		/// </summary>
		public GroupReceivedEventArgs() : base(null, false, null) { }

		public GroupReceivedEventArgs(Group group, Exception error = null, bool cancelled = false, object userState = null)
			: base(error, cancelled, userState)
		{
			Group = group;
		}
	}
}
