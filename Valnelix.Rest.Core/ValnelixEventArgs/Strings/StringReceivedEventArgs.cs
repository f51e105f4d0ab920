#region Usings

using System;
using System.ComponentModel;

#endregion
namespace Valnelix.Rest.Core.ValnelixEventArgs.Strings
{
    /// <summary>
    /// Event arguments for the StringReceived event
    /// </summary>
    public class StringReceivedEventArgs : AsyncCompletedEventArgs
    {
        /// <summary>
        /// Gets the received string.
        /// </summary>
        /// <value>
        /// The received string.
        /// </value>
        public String String{get; internal set;}

        /// <summary>
        /// Initializes a new instance of StringReceivedEventArgs.
        /// </summary>
        public StringReceivedEventArgs()
            : base(null, false, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of StringReceivedEventArgs.
        /// </summary>
        /// <param name="str">The received string.</param>
        /// <param name="error">Any error that occurred during the asynchronous operation.</param>
        /// <param name="cancelled">A value indicating whether an asynchronous operation has been canceled.</param>
        /// <param name="userState">The unique user state.</param>
        public StringReceivedEventArgs(string str, Exception error = null, bool cancelled = false, object userState = null)
            : base(error, cancelled, userState)
        {
            // The property is named String, which hides the type name System.String inside this
            // class.
            String = str;
        }
    }
}
