/*
 * Holds the raw data string read from one flash address of a module. The log and result classes
 * later parse that string into typed records.
 */
using System;
using Valnelix.IO.Commands;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Utilities;
using Valnelix.IO.Network;

namespace Valnelix.IO.Results.Flash
{
    public class PWFlashEntry: PWToStringObject
    {
        public UInt32 FlashAddress
        {
            get;
            private set;
        }

        internal string Data
        {
            get;
            private set;
        }

        internal PWModuleInterface Module { get; private set; }

        public PWFlashEntry(PWModuleInterface pvModule, UInt32 pvFlashAddress, string pvData)
        {
            Module = pvModule;
            FlashAddress = pvFlashAddress;
            Data = pvData;
        }
    }
}
