/*
 * Turns a received read flash reply into a PWFlashEntry for the request that caused it. ParseData
 * checks the reply length and that the sent command is a read flash request. If either check
 * fails, it sets an error message and the Error state on that sent command. Otherwise it splits
 * the data into MAC, flash text and position, looks the MAC up in the network interface and stores
 * the entry in ReceivedFlash. The constructor supplies both the network interface and the received
 * protocol, which every ParseData step reads.
 */
using System;
using Valnelix.IO.Communication;
using Valnelix.IO.Queue;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Network;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.Results.Flash;
using Valnelix.IO.Utilities;


namespace Valnelix.IO.Commands.V10
{
    internal class PWReadFlashReplyV1_0 : IReadFlashReply
    {

        #region IReceivableCommand Members


        public PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(2, 0); }
        }

        public IReceivedProtocol ReceivedProtocol
        {
            get;
            private set;
        }

        public void ParseData()
        {
            // A reply must be exactly 88 characters; otherwise the sent command is failed with an
            // error.
            if (ReceivedProtocol.Data.Length != 88)
            {
                // The reason is logged and also stored on the sent command, so that command's
                // result carries it.
                NetworkInterface.LogMessage("Invalid data length", PWMessageType.IOException);
                ReceivedProtocol.SentCommand.ErrorMessage = "Invalid data length";
                ReceivedProtocol.SentCommand.RequestProtocol.CommandState = PWCommandState.Error;
                return;
            }

            // The reply is only meaningful for a read flash request; any other sent command is
            // failed.
            IReadFlashRequest Request = ReceivedProtocol.SentCommand as IReadFlashRequest;
            if (Request == null)
            {
                NetworkInterface.LogMessage("Request for read flash command was null", PWMessageType.IOException);
                ReceivedProtocol.SentCommand.ErrorMessage = "Request command is empty. Internal error";
                ReceivedProtocol.SentCommand.RequestProtocol.CommandState = PWCommandState.Error;
                return;
            }

            // Fields are MAC, 64 characters of flash data and a 32-bit position.
            var ret = PWCommandFactory.Instance.ParseData(ReceivedProtocol.Data, (ulong)0, new PWStringData(64), (uint)0);

            // The indexes follow the order of the typed arguments passed to ParseData: 0 is the
            // MAC, 1 the flash text and 2 the position.
            uint Position = (uint)ret[2];
            PWStringData Data = (PWStringData)ret[1];
            PWModuleInterface module = NetworkInterface[(ulong)ret[0]];

            // An unknown MAC leaves ReceivedMac unchanged, and the flash entry is built with a
            // null module.
            if(module != null)
                ReceivedProtocol.ReceivedMac = module.MacId    ;
            // ReceivedFlash stays null until a reply passes both checks, so readers must handle
            // null after a failed parse.
            ReceivedFlash = new PWFlashEntry(module, Position, Data.StringValue);

        }

        #endregion

        #region IReceivableCommand Members


        public PWNetworkInterface NetworkInterface
        {
            get;
            private set;
        }

        public string CommandNumber
        {
            // The command number is looked up from the reply interface rather than stored here, so
            // it follows the protocol definition's mapping.
            get { return ProtocolDefinition.Instance.GetCommandNumberFromInterface(typeof(IReadFlashReply)); }
        }

        #endregion

        public PWReadFlashReplyV1_0(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
        {
            this.NetworkInterface = pvNetworkInterface;
            this.ReceivedProtocol = pvReceivedProtocol;
        }

        #region IReadFlash Members

        public PWFlashEntry ReceivedFlash { get; private set; }


        #endregion
    }
}
