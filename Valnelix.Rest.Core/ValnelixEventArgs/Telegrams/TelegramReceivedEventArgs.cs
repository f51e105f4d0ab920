/*
 * Carries one received Telegram to event handlers, together with the error, cancellation flag and
 * user state that AsyncCompletedEventArgs provides.
 */
using Valnelix.Rest.Core.DataModel.DirectObjects.Telegrams;
using System;
using System.ComponentModel;

namespace Valnelix.Rest.Core.ValnelixEventArgs.Telegrams
{
    /// <summary>
    /// 
    /// </summary>
    public class TelegramReceivedEventArgs : AsyncCompletedEventArgs
    {
        #region Public Properties
        /// <summary>
        /// 
        /// </summary>
        public Telegram Telegram { get; internal set; }


        #endregion Public Properties

        #region Constructor

        /// <summary>
        /// 
        /// </summary>
        public TelegramReceivedEventArgs()
            : base(null, false, null)
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="telegram"></param>
        /// <param name="error"></param>
        /// <param name="cancelled"></param>
        /// <param name="userState"></param>
        public TelegramReceivedEventArgs(Telegram telegram, Exception error = null, bool cancelled = false, object userState = null)
            : base(error, cancelled, userState)
        {
            // Callers may leave error, cancellation and state at their defaults of null, false and
            // null. Reading Telegram does not check Error or Cancelled, so a handler should test
            // them before relying on the value.
            Telegram = telegram;
        }

        #endregion Constructor

    }

}
