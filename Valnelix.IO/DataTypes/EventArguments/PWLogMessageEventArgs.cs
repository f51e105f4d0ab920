using System;

namespace Valnelix.IO.DataTypes.EventArguments
{
    /// <summary>
    /// Event data for one log message and its type; both are fixed once built.
    /// </summary>
    public class PWLogMessageEventArgs : EventArgs
    {

        #region Properties

        /// <summary>
        /// The type of the message
        /// </summary>
        public PWMessageType MessageType { get; private set; }

        /// <summary>
        /// The actual log message
        /// </summary>
        public string Message { get; private set; }

        #endregion

        #region c'tor

        /// <summary>
        /// Note that the message comes before the type in the parameter order.
        /// </summary>
        internal PWLogMessageEventArgs(string pvMessage, PWMessageType pvType)
        {
            this.MessageType = pvType;
            this.Message = pvMessage;
        } 

        #endregion

    }
}
