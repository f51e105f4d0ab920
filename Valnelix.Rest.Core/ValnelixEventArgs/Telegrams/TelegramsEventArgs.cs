#region Usings

using System;
using Valnelix.Rest.Core.DataModel;
using Valnelix.Rest.Core.DataModel.DirectObjects.Telegrams;

#endregion

namespace Valnelix.Rest.Core.ValnelixEventArgs.Telegrams
{
    /// <summary>
    /// Event arguments that carry a TelegramCollection.
    /// </summary>
    public class TelegramsEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the received TelegramCollection.
        /// </summary>
        /// <value>
        /// The received TelegramCollection.
        /// </value>
        public TelegramCollection Telegrams { get; internal set; }

        /// <summary>
        /// Initializes a new instance of TelegramsEventArgs.
        /// </summary>
        public TelegramsEventArgs()
        {
        }

        /// <summary>
        /// Initializes a new instance of TelegramsEventArgs.
        /// </summary>
        /// <param name="telegrams">The received TelegramCollection.</param>
        public TelegramsEventArgs(TelegramCollection telegrams)
        {
            // No error or cancel state is carried here, because this type derives from plain
            // EventArgs.
            Telegrams = telegrams;
        }
    }
}
