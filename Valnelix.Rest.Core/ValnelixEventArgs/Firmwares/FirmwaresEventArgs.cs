/*
 * Event data holding a firmware list; the parameterless constructor leaves Firmwares null, and
 * only this assembly can set it later.
 */
namespace Valnelix.Rest.Core.ValnelixEventArgs.Firmwares
{
    using System;
    using Valnelix.Rest.Core.DataModel.DirectObjects.Firmwares;

    public class FirmwaresEventArgs : EventArgs
    {
        public FirmwareCollection Firmwares { get; internal set; }

        public FirmwaresEventArgs() { }

        public FirmwaresEventArgs(FirmwareCollection firmwares)
        {
            Firmwares = firmwares;
        }
    }
}
