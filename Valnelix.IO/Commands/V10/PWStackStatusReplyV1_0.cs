/*
 * Decodes a stack-status reply whose layout is chosen by the length of the received data string.
 * Each recognised length selects a field template for PWCommandFactory.ParseData and a way to
 * derive the coordinator version. The parsed MAC, stack-up flag, extended PAN id and PAN id become
 * a PWStackStatusResult, and the MAC is also written back as the received MAC. Lengths 16, 14, 36
 * and 38 first get the network handle prepended to Data; the last three are then parsed again by a
 * recursive call.
 */
using System;
using Valnelix.IO.Commands.Interfaces;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Results;
using Valnelix.IO.Utilities;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.V10
{
    internal class PWStackStatusReplyV1_0 : IStackStatusReply
    {
        public PWStackStatusReplyV1_0(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
        {
            ReceivedProtocol = pvReceivedProtocol;
            // The received protocol must already carry the command it answers, because that
            // command's handle is copied here for matching.
            CommandHandle = pvReceivedProtocol.SentCommand.CommandHandle;
            NetworkInterface = pvNetworkInterface;
        }

        #region IReceivableCommand Members
        public PWStackStatusResult Result { get; private set; }

        public IReceivedProtocol ReceivedProtocol { get; private set; }

        public void ParseData()
        {
            // Each pair of lengths shares one field layout. Any length not listed leaves Result
            // null and sets no received MAC.
            if (ReceivedProtocol.Data.Length == 40 || ReceivedProtocol.Data.Length == 18)
            {                
                object[] lvReturnVal =  { UInt64.MinValue, default(bool), UInt64.MinValue, UInt16.MinValue };
                lvReturnVal = PWCommandFactory.Instance.ParseData(ReceivedProtocol.Data, lvReturnVal);

                Result = new PWStackStatusResult(new PWComplexVersion(1,0,1,0),
                    (ulong)lvReturnVal[0], (bool)lvReturnVal[1], (UInt64)lvReturnVal[2], (UInt16)lvReturnVal[3]);

                ReceivedProtocol.ReceivedMac = (UInt64)lvReturnVal[0];
            }
            else if (ReceivedProtocol.Data.Length == 42 || ReceivedProtocol.Data.Length == 20)
            {
                object[] lvReturnVal = { UInt64.MinValue, default(bool), default(bool), UInt64.MinValue, UInt16.MinValue };
                lvReturnVal = PWCommandFactory.Instance.ParseData(ReceivedProtocol.Data, lvReturnVal);

                PWComplexVersion coordVersion;
                // The first flag only chooses the coordinator's major version, 2.0 or 1.0. The
                // reported minor pair is 2.0 in both cases.
                if ((bool)lvReturnVal[1])
                    coordVersion = new PWComplexVersion(2, 0, 2, 0);
                else
                    coordVersion = new PWComplexVersion(1, 0, 2, 0);

                Result = new PWStackStatusResult(coordVersion,
                    (ulong)lvReturnVal[0], (bool)lvReturnVal[2], (UInt64)lvReturnVal[3], (UInt16)lvReturnVal[4]);

                ReceivedProtocol.ReceivedMac = (UInt64)lvReturnVal[0];
            }
            else if (ReceivedProtocol.Data.Length == 46 || ReceivedProtocol.Data.Length == 24)
            {
                // The leading UInt16 is parsed but not used, which is why the MAC and the later
                // fields sit one index further on.
                object[] lvReturnVal = { UInt16.MinValue, UInt64.MinValue, default(bool), default(bool), UInt64.MinValue, UInt16.MinValue };
                lvReturnVal = PWCommandFactory.Instance.ParseData(ReceivedProtocol.Data,
                                                                  lvReturnVal);

                PWComplexVersion lvCoordComVersion;

                var lvCoordVersion = (bool)lvReturnVal[2] ? new PWSimpleVersion(2, 0) : new PWSimpleVersion(1, 0);

                lvCoordComVersion = new PWComplexVersion(lvCoordVersion.Major, lvCoordVersion.Minor, 2, 0);

                Result = new PWStackStatusResult(lvCoordComVersion,
                    (UInt64)lvReturnVal[1], (bool)lvReturnVal[3], (UInt64)lvReturnVal[4], (UInt16)lvReturnVal[5]);

                ReceivedProtocol.ReceivedMac = (UInt64)lvReturnVal[1];
            }
            else if (ReceivedProtocol.Data.Length == 16)
            {
                // Data on the shared received protocol is replaced, not copied, so later readers
                // see the handle prefix. The first flag is then ignored and the version is fixed
                // at 1.0.1.0.
                ReceivedProtocol.Data = ReceivedProtocol.NetworkHandle.Value.UInt16ToHexString() + ReceivedProtocol.Data;

                object[] lvReturnVal = { UInt64.MinValue, default(bool), default(bool), UInt64.MinValue, UInt16.MinValue };
                lvReturnVal = PWCommandFactory.Instance.ParseData(ReceivedProtocol.Data, lvReturnVal);

                Result = new PWStackStatusResult(new PWComplexVersion(1, 0, 1, 0),
                    (ulong)lvReturnVal[0], (bool)lvReturnVal[2], (ulong)lvReturnVal[3], (ushort)lvReturnVal[4]);

                ReceivedProtocol.ReceivedMac = (ulong)lvReturnVal[0];
            }
            else if (ReceivedProtocol.Data.Length == 38 || ReceivedProtocol.Data.Length == 36 ||
                     ReceivedProtocol.Data.Length == 14)
            {
                // The recursive call only lands in another branch if the prefix brings the length
                // to a listed value. For example, if the prefix adds four characters, 14 becomes
                // 18, 36 becomes 40 and 38 becomes 42.
                ReceivedProtocol.Data = ReceivedProtocol.NetworkHandle.Value.UInt16ToHexString() + ReceivedProtocol.Data;
                ParseData();
            }
        }

        public PWNetworkInterface NetworkInterface { get; private set; }

        public string CommandNumber
        {
            get { return ProtocolDefinition.Instance.GetCommandNumberFromInterface(typeof(IStackStatusReply)); }
        }

        #endregion

        #region IVersionable Members

        public PWSimpleVersion Version { get { return new PWSimpleVersion(1, 0); } }

        #endregion

        #region ICommand Members

        public ulong CommandHandle { get; private set; }

        #endregion
    }
}
