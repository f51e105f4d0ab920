/*
 * Completion data for an asynchronous request that returns a user list, with error, cancellation
 * and caller state held by the base class.
 */
namespace Valnelix.Rest.Core.ValnelixEventArgs.Users
{
    using System;
    using System.ComponentModel;
    using Valnelix.Rest.Core.DataModel.DirectObjects.Users;

    public class UsersReceivedEventArgs : AsyncCompletedEventArgs
    {
        public UserCollection Users { get; internal set; }

        public UsersReceivedEventArgs() : base(null, false, null) { }

        /// <summary>
        /// The optional arguments default to success: no error, not cancelled and no user state.
        /// </summary>
        public UsersReceivedEventArgs(UserCollection users, Exception error = null, bool cancelled = false, object userState = null) : base(error, cancelled, userState)
        {
            Users = users;
        }
    }
}
