/*
 * Completion data for an asynchronous user request: the user, plus the error, cancelled flag and
 * user state held by AsyncCompletedEventArgs.
 */
namespace Valnelix.Rest.Core.ValnelixEventArgs.Users
{
    using System;
    using System.ComponentModel;
    using Valnelix.Rest.Core.DataModel.DirectObjects.Users;

    public class UserReceivedEventArgs : AsyncCompletedEventArgs
    {
        public User User { get; internal set; }

        /// <summary>
        /// No error, not cancelled, no user state, and User left null.
        /// </summary>
        public UserReceivedEventArgs() : base(null, false, null) { }

        public UserReceivedEventArgs(User user, Exception error = null, bool cancelled = false, object userState = null) : base(error, cancelled, userState)
        {
            User = user;
        }
    }
}
