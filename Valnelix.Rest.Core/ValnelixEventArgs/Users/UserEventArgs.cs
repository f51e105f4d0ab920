/*
 * Event data holding one User. The parameterless constructor leaves it null, and only this
 * assembly can assign it later.
 */
using System;
using Valnelix.Rest.Core.DataModel.DirectObjects.Users;

namespace Valnelix.Rest.Core.ValnelixEventArgs.Users
{
    public class UserEventArgs : EventArgs
    {
        public UserEventArgs()
        {
        }

        public UserEventArgs(User user)
        {
            User = user;
        }

        public User User { get; internal set; }
    }
}
