/*
 * Parses a version 2.1 module info reply into a PWModuleInfoResult. ParseData rejects any payload
 * that is not 58 bytes long. It has the command factory split the bytes by a typed template, then
 * builds the clock, mains frequency, flags and module lookup, and copies the module's MAC onto the
 * received protocol.
 */
using System;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Commands.V20;
using Valnelix.IO.Results;

namespace Valnelix.IO.Commands.V23
{
    internal class PWModuleInfoReplyV2_1 : PWModuleInfoReplyV2_0
    {
        public PWModuleInfoReplyV2_1(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
            :
            base(pvNetworkInterface, pvReceivedProtocol)
        { }
        public override void ParseData()
        {
            // On a wrong length, the sent command is marked as failed with a message, and Result
            // stays unset.
            if (ReceivedProtocol.Data.Length != 58)
            {
                NetworkInterface.LogMessage("Invalid data length",
                    PWMessageType.IOException);
                ReceivedProtocol.SentCommand.ErrorMessage = "Invalid data length";
                ReceivedProtocol.SentCommand.RequestProtocol.CommandState = PWCommandState.Error;
                return;
            }

            // The element types and order of this template set how the factory reads the payload,
            // and the returned values are read back below by index.
            object[] wvResult = { (UInt64)(0), (Byte)(0), (Byte)(0), (UInt16)(0), (UInt32)(0), (Byte)0, (Byte)0, new PWStringData(12), default(DateTime), (byte)0 };
            wvResult = PWCommandFactory.Instance.ParseData(ReceivedProtocol.Data, wvResult);

            // The year is stored as an offset from 2000, so a year byte of 24 gives 2024.
            PWClockInfo wvAbsoluteHour = new PWClockInfo(((Byte)wvResult[1]) + 2000/*YearOffset*/, (Byte)wvResult[2], (UInt16)wvResult[3]);

            PWBasicModuleHz wvHz;
            // Only these two codes map to a known frequency, and any other byte gives Unknown.
            if ((Byte)wvResult[6] == (Byte)133) //0x85
            {
                wvHz = PWBasicModuleHz.Hz50;
            }
            else if ((Byte)wvResult[6] == (Byte)197) //0xC5
            {
                wvHz = PWBasicModuleHz.Hz60;
            }
            else
            {
                wvHz = PWBasicModuleHz.Unknown;
            }

            // Index 0 of the BitArray is the lowest bit of the byte, so a flag byte of 0x02 passes
            // true for both flag arguments.
            var wvFlags = new System.Collections.BitArray(new Byte[] { (Byte)wvResult[5] });

            Result = new PWModuleInfoResult(NetworkInterface[(UInt64)wvResult[0]],
                wvAbsoluteHour,
                (UInt32)wvResult[4],
               !wvFlags[0],
               wvFlags[1],
               wvHz,
               ((PWStringData)wvResult[7]).StringValue, 
               (DateTime?)wvResult[8],
               (PWModuleType)(Byte)wvResult[9]);

            // The indexer may give no module for the id, and then the received MAC is left
            // unchanged.
            if (Result.Module != null)
            {
                ReceivedProtocol.ReceivedMac = Result.Module.MacId;
            }
        }
     
        public override PWSimpleVersion Version
        {
            get
            {
                return new PWSimpleVersion(2, 1);
            }
        }
    }
}
