/*
 * Stores networks and modules, and looks up a network's modules by that network's 64-bit MAC id.
 */
using System;
using System.Collections.Generic;

namespace Valnelix.IO.Data
{
    public interface IPWStorageEngine
    {
        IList<PWNetworkData> GetNetworks { get; }

        IList<PWModuleData> GetModulesByNetwork(UInt64 pvNetworkMacId);

        void SaveNetwork(PWNetworkData network);

        void SaveModule(PWModuleData pvModule);
    }
}
