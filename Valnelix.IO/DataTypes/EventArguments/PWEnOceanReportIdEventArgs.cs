/*
 * Event data carrying a numeric Id reported for a PWStealthZEInterface module; only code in this
 * assembly can create it.
 */
namespace Valnelix.IO.DataTypes.EventArguments
{
    using System;
    using Network;

    public class PWEnOceanReportIdEventArgs : EventArgs
    {
        internal PWEnOceanReportIdEventArgs(PWStealthZEInterface pvModule, uint pvId)
        {
            this.Module = pvModule;
            this.Id = pvId;
        }

        public uint Id { get; private set; }

        public PWStealthZEInterface Module { get; private set; }
    }
}
