/*
 * Decodes a reply to getting or setting a Circle's initial relay state into a result that pairs
 * the module found by MAC with the state value.
 */
namespace Valnelix.IO.Commands.V26
{
    using Valnelix.IO.Commands.Interfaces.Receivable;
    using Valnelix.IO.DataTypes;
    using Valnelix.IO.Network;
    using Valnelix.IO.Protocols.Interfaces;
    using Valnelix.IO.Results;
    using Valnelix.IO.Utilities;

    internal class PWCircleGetSetInitialRelaisStateReplyV2_6 : ICircleGetSetInitialRelaisStateReply 
    {
        #region Properties (4) 

        public PWCircleGetSetInitialRelaisStateResult CircleGetSetInitialRelaisStateResult { get; private set; }
        public IReceivedProtocol ReceivedProtocol { get; private set; }

        #endregion

        #region Constructors (1) 

        public PWCircleGetSetInitialRelaisStateReplyV2_6(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
        { 
            this.NetworkInterface = pvNetworkInterface;
            this.ReceivedProtocol = pvReceivedProtocol;
        }

        #endregion

        #region Methods (1) 

        // Public Methods (1) 

        public virtual void ParseData()
        { 
            // Only an 18-character payload is parsed, which matches 16 hex digits for the ulong
            // MAC plus 2 for the state byte. Any other length leaves the result null and logs
            // nothing.
            if (ReceivedProtocol.Data.Length == 18)
            {
                object[] parsedData = new object[] { (ulong)0, (byte)0 };
                parsedData = PWCommandFactory.Instance.ParseData(this.ReceivedProtocol.Data, parsedData);

                // The MAC is recorded before the module lookup, which uses the network interface's
                // indexer with that MAC.
                ReceivedProtocol.ReceivedMac = (ulong)parsedData[0];

                // The byte is cast directly to PWInitialRelaisStateType, so a value with no named
                // member passes through as a plain number.
                this.CircleGetSetInitialRelaisStateResult = new PWCircleGetSetInitialRelaisStateResult(this.NetworkInterface[this.ReceivedProtocol.ReceivedMac], (PWInitialRelaisStateType)parsedData[1]);
            }
        }

        #endregion

        #region ICircleGetSetInitialRelaisStateReply Members


        public PWNetworkInterface NetworkInterface { get; private set; }

        #endregion

        #region ICommand Members

        public virtual PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(2, 6); }
        }

        public string CommandNumber
        {
            get { return ProtocolDefinition.Instance.GetCommandNumberFromInterface(typeof(ICircleGetSetInitialRelaisStateReply)); }
        }
        #endregion
    }
}
