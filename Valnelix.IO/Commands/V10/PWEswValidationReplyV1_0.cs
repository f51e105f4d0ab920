/*
 * Parses a version 1.0 ESW validation reply. ParseData rejects any payload that is not 24
 * characters long. It then has the command factory split the payload into a MAC and a date, stores
 * both in Result, and copies the MAC back onto the received protocol. The constructor only stores
 * its two arguments, so Result stays null until ParseData has run.
 */
using System;
using Valnelix.IO.Commands.Interfaces;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Commands.V10
{
    internal class PWEswValidationReplyV1_0 : IESWValidateReply
    {
        #region Constructors

        public PWEswValidationReplyV1_0(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
        {
            this.NetworkInterface = pvNetworkInterface;
            this.ReceivedProtocol = pvReceivedProtocol;
        }

        #endregion

        #region Implementation of IESWValidateReply

        public PWEswImageValidationResult Result { get; private set; }

        public IReceivedProtocol ReceivedProtocol { get; private set; }

        public void ParseData()
        {
            // Exactly 24 characters: a 16-digit MAC plus an 8-character date field.
            if (this.ReceivedProtocol.Data.Length != 24) throw new FormatException();
            // The factory fills this array in order, and the casts below expect a UInt64 followed
            // by a DateTime.
            object[] tData = new object[] { (UInt64)0, default(DateTime) };
            tData = PWCommandFactory.Instance.ParseData(this.ReceivedProtocol.Data, tData);
            // A date that cannot be parsed comes back as null and is stored as MinValue instead.
            if (tData[1] == null) tData[1] = DateTime.MinValue;
            this.Result = new PWEswImageValidationResult((DateTime)tData[1], (UInt64)tData[0]);
            // This copies the parsed MAC onto the received protocol so that it carries the
            // sender's address.
            this.ReceivedProtocol.ReceivedMac = this.Result.MacId;
        }

        #endregion

        #region Implementation of IReceivableCommand

        public PWNetworkInterface NetworkInterface { get; private set; }

        public string CommandNumber
        {
            // The command number is looked up from the reply interface, so it follows the protocol
            // definition rather than a constant kept here.
            get { return ProtocolDefinition.Instance.GetCommandNumberFromInterface(typeof(IESWValidateReply)); }
        }

        public PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(1, 0); }
        }

        #endregion
    }
}
