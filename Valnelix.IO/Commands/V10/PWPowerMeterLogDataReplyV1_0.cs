/*
 * Turns one received power-meter log reply into a PWCircleLogDataFlashEntry. The constructor only
 * stores the network interface and the received protocol. ParseData must run afterwards, because
 * it reads the raw data, resolves the sending module and fills Result.
 */
using System;
using Valnelix.IO.Commands.Interfaces;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;
using Valnelix.IO.Results.Flash;
using Valnelix.IO.Queue;
using Valnelix.IO.Utilities;
namespace Valnelix.IO.Commands.V10
{
    internal class PWPowerMeterLogDataReplyV1_0 : IPowerMeterLogDataByAbsReply
    {
        public PWCircleLogDataFlashEntry Result { get; private set; }

        public IReceivedProtocol ReceivedProtocol { get; private set; }

        public void ParseData()
        {
            #region LogAddress Parsing
            // Each template slot sets the type PWCommandFactory parses into, and the unboxing
            // casts below must match these types exactly or they throw InvalidCastException.
            object[] tData = new object[] { (UInt64)0, (UInt32)0, (UInt32)0, (UInt32)0 };
            tData = PWCommandFactory.Instance.ParseData(ReceivedProtocol.Data, tData);

            // The first parsed value is the key into the network interface's module indexer, and
            // that module's MacId then overwrites ReceivedMac.
            PWModuleInterface tIntf = this.NetworkInterface[(UInt64)tData[0]];

            this.ReceivedProtocol.ReceivedMac = tIntf.MacId;


            #endregion
            // If characters 16 and 17 of the data are both '0', slots 1 to 3 are read as an
            // absolute hour, a UInt32 compare value and the UInt32 log address. Any other pair
            // selects the second layout.
            if (this.ReceivedProtocol.Data[16] == '0' && this.ReceivedProtocol.Data[17] == '0')
            {
                PWClockInfo tAbsHour = new PWClockInfo((UInt32)tData[1]);
                UInt32 tCompare = (UInt32)tData[2];
                this.Result = new PWCircleLogDataFlashEntry(tIntf, (UInt32)tData[3], this.ReceivedProtocol.Data, tAbsHour, true, tCompare);
            }
            else
            {
                // The bare 0 makes slot 4 an Int32, which is why the compare value is cast to
                // Int32 here. Year byte, month byte and UInt16 minutes go to the
                // year/month/minutes constructor of PWClockInfo.
                object[] tData2 = new object[] { (UInt64)0, (Byte)0, (Byte)0, (UInt16)0, 0, (UInt32)0 };
                tData2 = PWCommandFactory.Instance.ParseData(ReceivedProtocol.Data, tData2);
                PWClockInfo tAbsHour = new PWClockInfo((int)(Byte)tData2[1], (int)(Byte)tData2[2], (int)(UInt16)tData2[3]);
                Int32 tCompare = (Int32)tData2[4];
                this.Result = new PWCircleLogDataFlashEntry(tIntf, (UInt32)tData2[5], this.ReceivedProtocol.Data, tAbsHour, false, tCompare);
            }
        }



        #region IReceivableCommand Members

        public Valnelix.IO.Network.PWNetworkInterface NetworkInterface { get; private set; }

        public String CommandNumber
        {
            get { return ProtocolDefinition.Instance.GetCommandNumberFromInterface(typeof(IPowerMeterLogDataByAbsReply)); }
        }

        #endregion

        public PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(1, 0); }
        }

        public PWPowerMeterLogDataReplyV1_0(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
        {
            this.NetworkInterface = pvNetworkInterface;
            this.ReceivedProtocol = pvReceivedProtocol;
        }
    }
}
