using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Commands.V20
{
    /// <summary>
    /// Wake-up notice sent by a module; the constructor does not parse, so ParseData must be called
    /// before reading the MAC or the reason.
    /// </summary>
    internal class PWAnnounceAwakeRequestV1_0 : IAnnounceAwakeRequest
    {
        #region IPWReceivableCommand Members

        /// <summary>
        /// Returns the source mac who started contact with us
        /// </summary>
        public UInt64 MacId { get; private set; }

        /// <summary>
        /// The awake reason
        /// </summary>
        public PWWakeupReason Reason { get; private set; }

        /// <summary>
        /// Origin received data instance
        /// </summary>
        public IReceivedProtocol ReceivedProtocol { get; private set; }

        public void ParseData()
        {
            object[] args = new object[]{0ul,
                                     (byte)0};

            args = PWCommandFactory.Instance.ParseData(this.ReceivedProtocol.Data, args);

            // An all-ones MAC stops parsing, leaving MacId at 0, Reason at its default and
            // ReceivedMac unchanged.
            if ((UInt64)args[0] == UInt64.MaxValue)
            {
                return;
            }

            this.MacId = (UInt64)args[0];

            this.ReceivedProtocol.ReceivedMac = this.MacId;

            // Enum.ToObject accepts any byte, so an unknown reason is kept as an unnamed enum
            // value rather than rejected.
            this.Reason = (PWWakeupReason)Enum.ToObject(typeof(PWWakeupReason), (byte)args[1]);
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
            get { return ProtocolDefinition.Instance.GetCommandNumberFromInterface(typeof(IAnnounceAwakeRequest)); }
        }

        /// <summary>
        /// Return the execution version
        /// </summary>
        public PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(2, 0); }
        }

        #endregion

        #region Ctors

        public PWAnnounceAwakeRequestV1_0(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
        {
            this.NetworkInterface = pvNetworkInterface;
            this.ReceivedProtocol = pvReceivedProtocol;
        }

        #endregion
    }
}
