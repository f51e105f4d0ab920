/*
 * Event data carrying a group collection, which stays null unless passed in or assigned from
 * within this assembly.
 */
namespace Valnelix.Rest.Core.ValnelixEventArgs.Groups
{
    using System;
    using Valnelix.Rest.Core.DataModel.DirectObjects.Composites.Groups;

    public class GroupsEventArgs : EventArgs
    {
        public GroupCollection Groups { get; internal set; }

        public GroupsEventArgs() { }

        public GroupsEventArgs(GroupCollection groups)
        {
            Groups = groups;
        }
    }
}
