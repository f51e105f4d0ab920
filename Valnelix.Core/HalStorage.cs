/*
 * Adapts the database layer's networks and modules to the storage-engine interface. Reads turn
 * each stored network or module into a data object keyed by its MAC id. Writes look the record up
 * again by address and copy values back. GetModulesByNetwork turns the numeric network id into a
 * hex address to find the network, drops modules whose firmware date is not after a minimum date,
 * and fills a property bag. SaveModule later reads its calibration values from that bag.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using Valnelix.Util;
using Valnelix.IO;
using Valnelix.IO.Utilities;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Data;
using Valnelix.Dal;

namespace Valnelix.Core
{
    class HalStorage : IPWStorageEngine
    {
        #region IPWStorageEngine Members

        /// <summary>
        /// Builds one entry per listed network, carrying only its MAC id and the protocol version
        /// reported by its MC.
        /// </summary>
        public IList<PWNetworkData> GetNetworks
        {
            get
            {
                IList<PWNetwork> lnws = PWNetwork.List;
                List<PWNetworkData> ncdatas = new List<PWNetworkData>(lnws.Count);
                PWNetworkData ncdata;
                foreach (PWNetwork lnw in lnws)
                {
                    ncdata = new PWNetworkData();
                    ncdata.BaseVersion = new PWSimpleVersion(lnw.MC.ProtocolVersion);
                    ncdata.MacId = lnw.MACId;
                    ncdatas.Add(ncdata);
                }
                return ncdatas;
            }
        }

        public IList<PWModuleData> GetModulesByNetwork(ulong netwuid)
        {
            // A zero id yields null, while a network that is not found yields an empty list below.
            if (netwuid == 0)
            {
                return null;
            }
            string sadr = PWHexEncoding.UInt64ToHexString(netwuid);
            PWNetwork lnw = PWNetwork.GetByAddress(sadr);
            // An Id of 0 marks a lookup that found no stored network.
            if (lnw.Id == 0)
            {
                return new List<PWModuleData>();
            }
            IList<PWModule> lmods = lnw.Modules;
            List<PWModuleData> moddatas = new List<PWModuleData>(lmods.Count);
            try
            {
                PWModuleData moddata;
                PWModuleType rt;
                foreach (PWModule lmod in lmods)
                {
                    // Modules whose firmware timestamp is not later than the minimum date are left
                    // out.
                    if (lmod.FirmwareVersion <= Valnelix.Util.Constant.VALNELIX_MINDATE)
                    {
                        continue;
                    }
                    moddata = new PWModuleData();
                    moddata.MacId = lmod.MACId;
                    moddata.NetworkMacId = netwuid;
                    rt = (PWModuleType)lmod.RealType;
                    // Modules whose real type casts to a negative value are skipped.
                    if ((int)rt >= 0)
                    {
                        moddata.Properties.Add("MAC", lmod.MACAddress);
                        moddata.Properties.Add("Moment", DateTime.Now);
                        moddata.Properties.Add("NodeType", rt);
                        moddata.Properties.Add("Timestamp", lmod.FirmwareVersion);
                        moddata.Properties.Add("YearMonthMinute", new Valnelix.IO.DataTypes.PWClockInfo(lmod.LogDate));
                        moddata.Properties.Add("PN", lmod.HardwareVersion);
                        moddata.Properties.Add("Hz", (PWBasicModuleHz)lmod.Hz);
                        // Only ZigBee modules with a power meter get the four calibration keys
                        // that SaveModule reads back.
                        if (lmod.HasPowerMeter && lmod.IsZigBee)
                        {
                            moddata.Properties.Add("GainA", (float)lmod.GainA);
                            moddata.Properties.Add("GainB", (float)lmod.GainB);
                            moddata.Properties.Add("OffsetNoise", (float)lmod.OffsetNoise);
                            moddata.Properties.Add("OffsetTotal", (float)lmod.OffsetTotal);
                        }
                        switch (rt)
                        {
                            case PWModuleType.SEDSense:
                                {
                                    moddata.Properties.Add("AutoRemove", true);
                                    break;
                                }
                        }
                        moddatas.Add(moddata);
                    }
                }
            }
            catch (Exception)
            {
            }
            // If an exception occurs while converting, the loop stops and the modules gathered so
            // far are returned.
            return moddatas;
        }

        #endregion

        #region IPWStorageEngine Members


        public void SaveNetwork(Valnelix.IO.Data.PWNetworkData ndata)
        {
            string nwguid = Valnelix.IO.Utilities.PWHexEncoding.UInt64ToHexString(ndata.MacId);
            Valnelix.Dal.PWNetwork lnw = Valnelix.Dal.PWNetwork.GetByAddress(nwguid);
            lnw.MACAddress = nwguid;
        }

        public void SaveModule(PWModuleData mdata)
        {
            string id = Valnelix.IO.Utilities.PWHexEncoding.UInt64ToHexString(mdata.MacId);
            // A module that is not found (Id 0) is ignored without error.
            Valnelix.Dal.PWModule mod = Valnelix.Dal.PWModule.GetByAddress(mdata.MacId);
            if (mod.Id == 0)
            {
                return;
            }
            // Each of the four calibration keys must be present and hold a boxed float, as
            // GetModulesByNetwork adds them for ZigBee power-meter modules. Otherwise this throws
            // before anything is stored.
            mod.GainA = (float)mdata.Properties["GainA"];
            mod.GainB = (float)mdata.Properties["GainB"];
            mod.OffsetNoise = (float)mdata.Properties["OffsetNoise"];
            mod.OffsetTotal = (float)mdata.Properties["OffsetTotal"];
            mod.Store();
        }

        #endregion
    }
}
