using System;
using System.Text.RegularExpressions;
using Valnelix.IO.DataTypes.EventArguments;
using Valnelix.IO.Network;

namespace Valnelix.IO.Workers
{
    /// <summary>
    /// Base for workers that collect serial text in one shared string; subclasses say, through
    /// CommandReg, what counts as a complete command and consume it in WorkerMethod.
    /// </summary>
    internal abstract class PWReceiveBuffer
    {
        /// <summary>
        /// Guards _receiveBuffer so appends from the reader and matches from the worker never
        /// interleave.
        /// </summary>
        protected object _receiveBufferLockObject = new object();
        protected string _receiveBuffer = "";
        protected PWNetworkInterface _NetworkInterface;

        public PWReceiveBuffer(PWNetworkInterface pvNetworkInterface)
        {
            this._NetworkInterface = pvNetworkInterface;
        }

        /// <summary>
        /// Determines if the condition is true
        /// </summary>
        /// <returns>Returns true if a command was found</returns>
        public bool Condition()
        {
            // Reads the buffer under the same lock as AddDataToBuffer, so a match is never tried
            // on a half-appended string.
            lock (_receiveBufferLockObject)
            {
                return this.CommandReg.IsMatch(_receiveBuffer);
            }
        }

        /// <summary>
        /// Determines the command reg.
        /// </summary>
        protected abstract Regex CommandReg
        {
            get;
        }

        /// <summary>
        /// The command queue will call this method when the thread has to work.
        /// </summary>
        public abstract void WorkerMethod();

        /// <summary>
        /// Adds the data to the local buffer.
        /// </summary>
        public void AddDataToBuffer(string pvData)
        {
            lock (_receiveBufferLockObject)
            {
                // Data is only appended here; any trimming of consumed text is left to subclasses,
                // which must take the same lock.
                this._receiveBuffer += pvData;
            }
        }

        public event EventHandler<CommandReceivedEventArgs> OnCommandReceived;
        /// <summary>
        /// Lets subclasses check for subscribers first, since RaiseOnCommandReceived calls the
        /// event without a null check.
        /// </summary>
        protected bool OnCommandReceivedIsNull
        {
            get
            {
                return this.OnCommandReceived == null;
            }
        }

        /// <summary>
        /// Raises the on command received.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="Valnelix.IO.DataTypes.EventArguments.CommandReceivedEventArgs"/> instance containing the event data.</param>
        protected void RaiseOnCommandReceived(object sender, CommandReceivedEventArgs e)
        {
            // Throws NullReferenceException when nobody is subscribed; check
            // OnCommandReceivedIsNull before calling.
            this.OnCommandReceived(sender, e);
        }


    }
}
