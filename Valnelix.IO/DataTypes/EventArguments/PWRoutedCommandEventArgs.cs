using System;
using Valnelix.IO.Network;
using Valnelix.IO.Results;

namespace Valnelix.IO.DataTypes.EventArguments
{
    /// <summary>
    /// This class is used due to event handling; do not use it on a 'normal' base! 
    /// </summary>
    public class PWRoutedCommandEventArgs : EventArgs
    {
        /// <summary>
        /// Handled starts false; a handler sets it to true to claim the routed command.
        /// </summary>
        internal PWRoutedCommandEventArgs(PWAbstractHandlesRoutedCommands pvModule, PWRoutedCommandResult pvResult)
        {
            Handled = false;
            Result = pvResult;
            Source = pvModule;
        }

        /// <summary>
        /// Handlers can set this to true to mark the command as dealt with.
        /// </summary>
        public bool Handled { get; set; }

        /// <summary>
        /// The Module that sent this command (which do 'know' its ApplicationMessage routing capabilities)
        /// </summary>
        public PWAbstractHandlesRoutedCommands Source { get; private set; }

        public PWRoutedCommandResult Result { get; private set; }
    }

    /// <summary>
    /// This class is used due to event handling; do not use it on a 'normal' base! 
    /// </summary>
    public class PWRoutedApplicationMessageEventArgs : EventArgs
    {
        /// <summary>
        /// Same pattern as PWRoutedCommandEventArgs, but for application messages; Handled starts
        /// false.
        /// </summary>
        internal PWRoutedApplicationMessageEventArgs(PWAbstractHandlesApplicationMessage pvApplicationMessageModule,
            PWRoutedApplicationMessageResult pvResult)
        {
            Handled = false;
            Result = pvResult;
            Module = pvApplicationMessageModule;
        }

        /// <summary>
        /// Handlers can set this to true to mark the message as dealt with.
        /// </summary>
        public bool Handled { get; set; }

        /// <summary>
        /// The Module that sent this command (which do 'know' its ApplicationMessage routing capabilities)
        /// </summary>
        public PWAbstractHandlesApplicationMessage Module { get; private set; }

        public PWRoutedApplicationMessageResult Result { get; private set; }
    }
}
