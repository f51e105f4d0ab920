/*
 * Plain event data carrying a user collection; its setter is internal, so only this assembly can
 * replace it after construction.
 */
using System;
using Valnelix.Rest.Core.DataModel.DirectObjects.Users;

namespace Valnelix.Rest.Core.ValnelixEventArgs.Users
{
    public class UsersEventArgs : EventArgs
    {
        public UsersEventArgs()
        {
        }

        public UsersEventArgs(UserCollection users)
        {
            Users = users;
        }

        public UserCollection Users { get; internal set; }
    }
}
