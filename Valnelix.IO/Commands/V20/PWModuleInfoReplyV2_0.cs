/*
 * Turns a module-information reply of exactly 58 characters into a PWModuleInfoResult. ParseData
 * passes a template of typed slots to PWCommandFactory, which returns the filled values. It builds
 * clock info, maps the frequency byte to an enum, and finds the module on the network interface by
 * its MAC. A reply of the wrong length does not produce a result; instead it marks the sent
 * command as failed.
 */
#region
using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;
using Valnelix.IO.Utilities;

#endregion

namespace Valnelix.IO.Commands.V20
{
    internal class PWModuleInfoReplyV2_0 : IModuleInfoReply
    {
        public PWModuleInfoReplyV2_0(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
        {
            this.NetworkInterface = pvNetworkInterface;
            this.ReceivedProtocol = pvReceivedProtocol;
        }

        /// <summary>
        /// The module information
        /// </summary>
        public PWModuleInfoResult Result { get; protected set; }

        /// <summary>
        /// Origin received data instance
        /// </summary>
        public IReceivedProtocol ReceivedProtocol { get; private set; }

        public virtual void ParseData()
        {
            // When the length is wrong, Result is not assigned, and the request that sent the
            // command gets an error message and the Error state.
            if (this.ReceivedProtocol.Data.Length != 58)
            {
                this.NetworkInterface.LogMessage("Invalid data length", PWMessageType.IOException);
                this.ReceivedProtocol.SentCommand.ErrorMessage = "Invalid data length";
                this.ReceivedProtocol.SentCommand.RequestProtocol.CommandState = PWCommandState.Error;
                return;
            }

            // The order and runtime types of these initial values tell the parser what to read: a
            // MAC, three clock values, a 32-bit value, a flag, a frequency byte, a 12-character
            // string, a timestamp and a module type byte.
            object[] args = new object[]{0UL,
                                     (byte)0,
                                     (byte)0,
                                     (UInt16)0,
                                     (UInt32)0,
                                     false,
                                     (byte)0x00,
                                     new PWStringData(12),
                                     default(DateTime),
                                     (byte)0x00
                                    };

            args = PWCommandFactory.Instance.ParseData(this.ReceivedProtocol.Data, args);

            // The first clock value is stored as an offset from 2000, so a byte of 23 becomes
            // 2023.
            PWClockInfo clockInfo = new PWClockInfo((byte)args[1] + 2000, (Int32)(byte)args[2], (Int32)(UInt16)args[3]);

            PWBasicModuleHz frequencyEnum;

            // Only 0x85 and 0xC5 are recognised; any other byte maps to Unknown.
            if ((byte)args[6] == 0x85)
            {
                frequencyEnum = PWBasicModuleHz.Hz50;
            }
            else if ((byte)args[6] == 0xc5)
            {
                frequencyEnum = PWBasicModuleHz.Hz60;
            }
            else
            {
                frequencyEnum = PWBasicModuleHz.Unknown;
            }

            // The flag in slot 5 is inverted before it is passed on. The module comes from the
            // interface indexer, which is why the null check follows.
            this.Result = new PWModuleInfoResult(this.NetworkInterface[(UInt64)args[0]], clockInfo, (UInt32)args[4],
                                                 !(Boolean)args[5], frequencyEnum,
                                                 ((PWStringData)args[7]).StringValue,
                                                 (DateTime)args[8],
                                                 (PWModuleType)(Int32)(byte)args[9]);

            if (this.Result.Module != null)
            {
                // ReceivedMac is updated only when a module was found for the parsed MAC.
                this.ReceivedProtocol.ReceivedMac = this.Result.Module.MacId;
            }
        }

        /// <summary>
        /// Returns the PWNetworkInterface which belongs to the command
        /// </summary>
        public PWNetworkInterface NetworkInterface { get; private set; }

        /// <summary>
        /// Returns the command number
        /// </summary>
        public string CommandNumber
        {
            get { return ProtocolDefinition.Instance.GetCommandNumberFromInterface(typeof(IModuleInfoReply)); }
        }

        /// <summary>
        /// Return the execution version
        /// </summary>
        public virtual PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(2, 0); }
        }
    }
}
