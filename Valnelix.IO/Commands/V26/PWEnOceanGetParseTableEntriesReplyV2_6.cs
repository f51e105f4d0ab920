/*
 * Decodes a reply carrying four parse-table entries of an EnOcean-capable module. The constructor
 * does not parse. ParseData requires exactly 112 characters and parses a MAC followed by four
 * groups of nine fields. It then looks up the module by MAC and builds a result only when the
 * module is a StealthZE with a PWStealthZEInterface specialization. A wrong length or an unknown
 * MAC marks the sent command as failed. A known module of another type leaves Result unset and
 * reports no error.
 */
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;
using Valnelix.IO.Utilities;
using System;
using System.Collections.Generic;

namespace Valnelix.IO.Commands.V26
{
     class PWEnOceanGetParseTableEntriesReplyV2_6 : IEnOceanGetParseTableEntriesReply 
    {
        public PWEnOceanGetParseTableEntriesReplyV2_6(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
        {
            NetworkInterface = pvNetworkInterface;
            ReceivedProtocol = pvReceivedProtocol;
        }

        /// <summary>
        /// ParseData and Version are virtual and Result has a protected setter, so a derived class
        /// can replace the parsing and set its own result.
        /// </summary>
        public virtual void ParseData()
        {
            // 112 matches an 8-byte MAC plus four 12-byte entries written as two characters per
            // byte: 16 + 4 × 24.
            if (ReceivedProtocol.Data.Length != 112)
            {
                NetworkInterface.LogMessage("Invalid data length", PWMessageType.IOException);
                ReceivedProtocol.SentCommand.ErrorMessage = "Invalid data length";
                ReceivedProtocol.SentCommand.RequestProtocol.CommandState = PWCommandState.Error;
                return;
            }
            else
            {
                // Slot 0 is the MAC. Each entry takes nine slots: index, 32-bit id, expected data,
                // data mask, expected status, status mask, delay, port id and broadcast flag. The
                // entries start at slots 1, 10, 19 and 28.
                var objArray = new object[] { (ulong)0, (byte)0, (UInt32)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, (UInt32)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, (UInt32)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, (UInt32)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0 };
                objArray = PWCommandFactory.Instance.ParseData(ReceivedProtocol.Data, objArray);
                PWModuleInterface module = NetworkInterface.GetModuleByMacId((ulong)objArray[0]);
                // An unknown MAC fails the sent command; no result is built and ReceivedMac is not
                // set.
                if (module == null)
                {
                    NetworkInterface.LogMessage("Enocean Parse Table info of invalid module received", PWMessageType.IOException);
                    ReceivedProtocol.SentCommand.ErrorMessage = "Result from unknown module";
                    ReceivedProtocol.SentCommand.RequestProtocol.CommandState = PWCommandState.Error;
                }
                else if (module.ModuleType == PWModuleType.StealthZE && module.Specialized != null && module.Specialized is PWStealthZEInterface)
                {
                    // Entries are added in the order they appear in the data.
                    var entries = new List<PWEnOceanParseTableEntry>();

                    var entry = new PWEnOceanParseTableEntry();
                    entry.Index = (byte)objArray[01];
                    entry.EnOceanId = (UInt32)objArray[02];
                    entry.ExpectedData = (byte)objArray[03];
                    entry.DataMask = (byte)objArray[04];
                    entry.ExpectedStatus = (byte)objArray[05];
                    entry.StatusMask = (byte)objArray[06];
                    entry.Delay = (byte)objArray[07];
                    entry.PortId = (byte)objArray[08];
                    // Only a byte value of 1 counts as true; any other value gives false.
                    entry.BroadcastStatus = (byte)objArray[09] == 1 ? true : false;
                    entries.Add(entry);


                    entry = new PWEnOceanParseTableEntry();
                    entry.Index = (byte)objArray[10];
                    entry.EnOceanId = (UInt32)objArray[11];
                    entry.ExpectedData = (byte)objArray[12];
                    entry.DataMask = (byte)objArray[13];
                    entry.ExpectedStatus = (byte)objArray[14];
                    entry.StatusMask = (byte)objArray[15];
                    entry.Delay = (byte)objArray[16];
                    entry.PortId = (byte)objArray[17];
                    entry.BroadcastStatus = (byte)objArray[18] == 1 ? true : false;
                    entries.Add(entry);

                    entry = new PWEnOceanParseTableEntry();
                    entry.Index = (byte)objArray[19];
                    entry.EnOceanId = (UInt32)objArray[20];
                    entry.ExpectedData = (byte)objArray[21];
                    entry.DataMask = (byte)objArray[22];
                    entry.ExpectedStatus = (byte)objArray[23];
                    entry.StatusMask = (byte)objArray[24];
                    entry.Delay = (byte)objArray[25];
                    entry.PortId = (byte)objArray[26];
                    entry.BroadcastStatus = (byte)objArray[27] == 1 ? true : false;
                    entries.Add(entry);

                    entry = new PWEnOceanParseTableEntry();
                    entry.Index = (byte)objArray[28];
                    entry.EnOceanId = (UInt32)objArray[29];
                    entry.ExpectedData = (byte)objArray[30];
                    entry.DataMask = (byte)objArray[31];
                    entry.ExpectedStatus = (byte)objArray[32];
                    entry.StatusMask = (byte)objArray[33];
                    entry.Delay = (byte)objArray[34];
                    entry.PortId = (byte)objArray[35];
                    entry.BroadcastStatus = (byte)objArray[36] == 1 ? true : false;
                    entries.Add(entry);

                    // ReceivedMac on the received protocol is updated only on this success path,
                    // after the result is built.
                    Result = new PWEnOceanGetParseTableEntriesResult(module, entries);
                    ReceivedProtocol.ReceivedMac = (ulong)objArray[0];
                }
            }
        }

        public virtual PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(2, 6); }
        }

        public PWEnOceanGetParseTableEntriesResult Result
        {
            get;
            protected set;
        }

        public IReceivedProtocol ReceivedProtocol
        {
            get;
            private set;
        }

        public PWNetworkInterface NetworkInterface
        {
            get;
            private set;
        }

        public string CommandNumber
        {
            get { return ProtocolDefinition.Instance.GetCommandNumberFromInterface(typeof(IEnOceanGetParseTableEntriesReply)); }
        }
    }
}
