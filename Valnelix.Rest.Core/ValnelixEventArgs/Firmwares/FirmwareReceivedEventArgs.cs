/*
 * Completion-style event data for a received firmware. AsyncCompletedEventArgs carries the error,
 * cancelled flag and user state, and Firmware holds the result, which stays null after the
 * parameterless constructor.
 */
using System;
using System.ComponentModel;
using Valnelix.Rest.Core.DataModel.DirectObjects.Firmwares;

namespace Valnelix.Rest.Core.ValnelixEventArgs.Firmwares
{
    public class FirmwareReceivedEventArgs : AsyncCompletedEventArgs
    {
        public FirmwareReceivedEventArgs()
            : base(null, false, null)
        {
        }

        public FirmwareReceivedEventArgs(Firmware firmware, Exception error = null, bool cancelled = false, object userState = null)
            : base(error, cancelled, userState)
        {
            Firmware = firmware;
        }

        public Firmware Firmware { get; internal set; }
    }
}
