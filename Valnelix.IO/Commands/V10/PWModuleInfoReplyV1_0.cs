/*
 * Parses the payload of a module-info reply into a PWModuleInfoResult. The payload is first
 * brought to 58 characters; any other length marks the sent command as an error. The module type
 * and a timestamp in fixed positions choose a protocol version, and that version picks one of two
 * field layouts for PWCommandFactory.ParseData. In both layouts the frequency byte is mapped to 50
 * Hz, 60 Hz or unknown, and when a module is resolved its MAC id is copied to ReceivedMac.
 */
using System;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Utilities;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO;
using Valnelix.IO.Commands.Interfaces;

namespace Valnelix.IO.Commands.V10
{
    internal class PWModuleInfoReplyV1_0 : IModuleInfoReply
    {
        #region IModuleInfoReply Members

        public PWModuleInfoResult Result { get; private set; }

        #endregion

        #region IReceivableCommand Members

        public IReceivedProtocol ReceivedProtocol { get; private set; }

        public void ParseData()
        {

            // A 62-character payload loses its first 4 characters and becomes 58. A 58-character
            // payload is kept as it is.
            if (ReceivedProtocol.Data.Length == 62)
            {
                // Strip away prefix
                ReceivedProtocol.Data = ReceivedProtocol.Data.Substring(4);
            }

            // On any other length the error is logged and set on the sent command, and the method
            // returns without assigning Result.
            if (ReceivedProtocol.Data.Length != 58)
            {
                NetworkInterface.LogMessage("Invalid data format", PWMessageType.IOException);
                ReceivedProtocol.SentCommand.ErrorMessage = "Invalid data length";
                ReceivedProtocol.SentCommand.RequestProtocol.CommandState = PWCommandState.Error;
                return;
            }

            // Type and timestamp determine the protocol version of the remaining data
            object[] timestamp = new object[] { default(DateTime) };
            // The arrays act as templates whose element types tell ParseData what to read. The
            // code then casts the returned entries back to those same types.
            object[] type = new object[] { (byte)0 };
            // Characters 56–57 are the last two of the 58, read as the module type byte.
            // Characters 48–55 hold the timestamp.
            type = PWCommandFactory.Instance.ParseData(ReceivedProtocol.Data.Substring(56, 2), type);
            timestamp = PWCommandFactory.Instance.ParseData(ReceivedProtocol.Data.Substring(48, 8), timestamp);

            // The command version of the first protocol version that matches this type and
            // timestamp decides which layout follows.
            var max = ProtocolDefinition.Instance.GetFirstProtocolVersionFromTimestamp((PWModuleType)(byte)type[0], (DateTime)timestamp[0]).CommandVersion;
            object[] values = null;


            // Version 2 and later carry the clock as a byte, a byte and a ushort, which puts the
            // frequency byte at index 6.
            if (max.Major >= 2)
            {
                values = new object[] { 0UL, (byte)0, (byte)0, (ushort)0, 0U, false, (byte)0, new PWStringData(12), default(DateTime), (byte)0 };
                values = PWCommandFactory.Instance.ParseData(ReceivedProtocol.Data, values);
                PWBasicModuleHz hz;
                // 0x85 maps to 50 Hz and 0xC5 to 60 Hz; any other value is Unknown. The older
                // layout uses the same mapping.
                if ((byte)values[6] == 0x85)
                {
                    hz = PWBasicModuleHz.Hz50;
                }
                else if ((byte)values[6] == 0xC5)
                {
                    hz = PWBasicModuleHz.Hz60;
                }
                else
                {
                    hz = PWBasicModuleHz.Unknown;
                }

                // 2000 is added to the first clock byte before the clock is built.
                PWClockInfo dateTime = new PWClockInfo((byte)values[1] + 2000, (byte)values[2], (ushort)values[3]); 

                // The module is found by MAC id through the network interface indexer. The boolean
                // field is inverted before it is passed on.
                Result = new PWModuleInfoResult(NetworkInterface[(ulong)values[0]],
                                                dateTime,
                                                (uint)values[4],
                                                !(bool)values[5],
                                                hz,
                                                ((PWStringData)values[7]).StringValue,
                                                (DateTime)values[8],
                                                (PWModuleType)(byte)values[9]);


            }
            else
            {
                // The older layout has a single uint clock value, so the frequency byte sits at
                // index 4.
                values = new object[] { 0UL, 0U, 0U, false, (byte)0, new PWStringData(12), default(DateTime), (byte)0 };
                values = PWCommandFactory.Instance.ParseData(ReceivedProtocol.Data, values);

                PWBasicModuleHz hz;
                if ((byte)values[4] == 0x85)
                {
                    hz = PWBasicModuleHz.Hz50;
                }
                else if ((byte)values[4] == 0xC5)
                {
                    hz = PWBasicModuleHz.Hz60;
                }
                else
                {
                    hz = PWBasicModuleHz.Unknown;
                }

                PWClockInfo dateTime = new PWClockInfo((uint)values[1]);
                Result = new PWModuleInfoResult(NetworkInterface[(ulong)values[0]],
                                                dateTime,
                                                (uint)values[2],
                                                !(bool)values[3],
                                                hz,
                                                ((PWStringData)values[5]).StringValue,
                                                (DateTime)values[6],
                                                (PWModuleType)(byte)values[7]);

            }

            // ReceivedMac is set only when the indexer returned a module.
            if (Result.Module != null)
            {
                ReceivedProtocol.ReceivedMac = Result.Module.MacId;
            }
        }
        #endregion

        #region ICommand Members

        public PWNetworkInterface NetworkInterface { get; private set; }

        public string CommandNumber
        {
            // Looked up from the interface type rather than stored as a constant.
            get { return ProtocolDefinition.Instance.GetCommandNumberFromInterface(typeof(IModuleInfoReply)); }
        }

        public PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(1, 0); }
        }

        #endregion

        public PWModuleInfoReplyV1_0(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
        {
            this.NetworkInterface = pvNetworkInterface;
            this.ReceivedProtocol = pvReceivedProtocol;
        }
    }
}
