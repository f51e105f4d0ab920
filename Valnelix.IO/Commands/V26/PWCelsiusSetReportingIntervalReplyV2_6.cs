/*
 * Parses a received reply to a reporting-interval change into a result tied to the module that
 * sent it. The constructor stores the network interface and received protocol. ParseData then
 * reads the sender's MAC and one byte from the protocol data, writes the MAC back onto the
 * protocol and looks the module up through the network interface. CommandNumber is resolved from
 * the reply interface type rather than stored.
 */
using System;
using Valnelix.IO.Network;
using Valnelix.IO.Results;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Utilities;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Commands.Interfaces.Receivable;

namespace Valnelix.IO.Commands.V26
{
    internal class PWCelsiusSetReportingIntervalReplyV2_6 : ICelsiusSetReportingIntervalReply
    {
        #region ICommand implementation

        public virtual void ParseData()
        {
            // Only data exactly 18 characters long is parsed; any other length leaves
            // CelsiusSetReportingIntervalResult null and raises no error.
            if (this.ReceivedProtocol.Data.Length == 18)
            {
                object[]    parsedData;
                // The template fixes field order and types, a UInt64 MAC first and then a byte,
                // and the returned elements are cast back to those same types.
                parsedData = new object[] { (UInt64)0, (byte)0x00 };

                parsedData = PWCommandFactory.Instance.ParseData(this.ReceivedProtocol.Data, parsedData);

                // Stored on the received protocol before the result is built, so the protocol also
                // reports the sender's MAC.
                this.ReceivedProtocol.ReceivedMac = (UInt64)parsedData[0];

                this.CelsiusSetReportingIntervalResult = new PWCelsiusSetReportingIntervalResult(NetworkInterface[this.ReceivedProtocol.ReceivedMac], (byte)parsedData[1]);

            }
        }

        #endregion

        #region ICommandDetails implementation

        public PWCelsiusSetReportingIntervalResult CelsiusSetReportingIntervalResult { get; private set; }

        #endregion

        #region ICommandVersion implementation

        public virtual PWSimpleVersion Version { get { return new PWSimpleVersion(2, 6); } }

        #endregion

        #region IReceivableCommand implementation

        public IReceivedProtocol ReceivedProtocol { get; private set; }

        public PWNetworkInterface NetworkInterface { get; private set; }

        public string CommandNumber { get { return ProtocolDefinition.Instance.GetCommandNumberFromInterface(typeof(ICelsiusSetReportingIntervalReply)); } }

        #endregion

        #region c'tor

        public PWCelsiusSetReportingIntervalReplyV2_6(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
        {
            this.NetworkInterface = pvNetworkInterface;
            this.ReceivedProtocol = pvReceivedProtocol;
        }

        #endregion

    }
}
