/*
 * Carries a received TelegramCollection to event handlers, together with the error, cancellation
 * flag and user state that AsyncCompletedEventArgs provides.
 */
using Valnelix.Rest.Core.DataModel.DirectObjects.Telegrams;
using System;
using System.ComponentModel;

namespace Valnelix.Rest.Core.ValnelixEventArgs.Telegrams
{
    /// <summary>
    /// 
    /// </summary>
    public class TelegramsReceivedEventArgs : AsyncCompletedEventArgs
    {
        #region Public Properties
        /// <summary>
        /// 
        /// </summary>
        public TelegramCollection Telegrams { get; internal set; }


        #endregion Public Properties

        #region Constructor

        /// <summary>
        /// 
        /// </summary>
        public TelegramsReceivedEventArgs()
            : base(null, false, null)
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="telegrams"></param>
        /// <param name="error"></param>
        /// <param name="cancelled"></param>
        /// <param name="userState"></param>
        public TelegramsReceivedEventArgs(TelegramCollection telegrams, Exception error = null, bool cancelled = false, object userState = null)
            : base(error, cancelled, userState)
        {
            // The parameterless constructor leaves Telegrams null with no error or cancellation.
            // Reading Telegrams does not consult Error or Cancelled, so a handler should check
            // them first. The internal setter lets only this assembly assign it.
            Telegrams = telegrams;
        }

        #endregion Constructor

    }

}
