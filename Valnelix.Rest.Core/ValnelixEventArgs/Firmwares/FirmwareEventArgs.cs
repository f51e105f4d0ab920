/*
 * Plain event data carrying one Firmware; its setter is internal, so only this assembly can change
 * it after construction.
 */
using System;
using Valnelix.Rest.Core.DataModel.DirectObjects.Firmwares;

namespace Valnelix.Rest.Core.ValnelixEventArgs.Firmwares
{
    public class FirmwareEventArgs : EventArgs
    {
        public FirmwareEventArgs()
        {
        }

        public FirmwareEventArgs(Firmware firmware)
        {
            Firmware = firmware;
        }

        public Firmware Firmware { get; internal set; }
    }
}
