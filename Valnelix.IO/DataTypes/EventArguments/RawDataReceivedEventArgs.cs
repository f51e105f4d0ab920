/*
 * Event data that carries one received raw string; only code inside this assembly can create it.
 */
using System;
using Valnelix.IO.DataTypes;

namespace Valnelix.IO.DataTypes.EventArguments
{
    public class RawDataReceivedEventArgs : EventArgs
    {
        internal RawDataReceivedEventArgs(string pvData)
        {
            Data = pvData;
        }

        public string Data { get; private set; }
    }
}
