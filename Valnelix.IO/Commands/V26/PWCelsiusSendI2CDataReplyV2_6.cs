/*
 * Turns a received I2C reply into a PWCelsiusBasicI2CResult for the device whose MAC the reply
 * carries. ParseData picks a layout by the length of ReceivedProtocol.Data and hands
 * PWCommandFactory an array of typed placeholders. It reads the filled array back by position and
 * writes the parsed MAC onto the shared received protocol object.
 */
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Utilities;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Results;

namespace Valnelix.IO.Commands.V26
{
    internal class PWCelsiusSendI2CDataReplyV2_6 : ICelsiusSendI2CDataReply
    {
        #region Constructors

        public PWCelsiusSendI2CDataReplyV2_6(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol){
            this.NetworkInterface = pvNetworkInterface;
            this.ReceivedProtocol = pvReceivedProtocol;
        }

        #endregion

        #region ICelsiusSendI2CDataReply Members

        public virtual void ParseData()
        {
            object[] parParseResult;
            object[] parParams;
            object[] parParamsMessage;
            PWStringData parCelsiusI2CResult;

            // Lengths of 18 or more carry a MAC, a byte and a string. The string placeholder is
            // sized to the characters past the first 18, so a 26-character Data gives
            // PWStringData(8).
            if (this.ReceivedProtocol.Data.Length >= 18){
                parParams = new object[3];
                parParams[0] = (ulong)0;
                parParams[1] = (byte)0;
                parParams[2] = new PWStringData(this.ReceivedProtocol.Data.Length - 18);
                parParseResult = parParams;

                // The result is read as ulong at [0], byte at [1] and PWStringData at [2]. The
                // unboxing casts below throw if those positions hold other types.
                parParseResult = PWCommandFactory.Instance.ParseData(this.ReceivedProtocol.Data, parParseResult);
            
                this.ReceivedProtocol.ReceivedMac = (ulong)parParseResult[0];
                parCelsiusI2CResult = parParseResult[2] as PWStringData;
                if (parCelsiusI2CResult != null)
                {
                    CelsiusI2CResult = new PWCelsiusBasicI2CResult(NetworkInterface[this.ReceivedProtocol.ReceivedMac],(byte)parParseResult[1], parCelsiusI2CResult.StringValue);
                } else{
                    // If slot [2] is not a PWStringData, the 'as' cast yields null and the result
                    // gets an empty string.
                    CelsiusI2CResult = new PWCelsiusBasicI2CResult(NetworkInterface[this.ReceivedProtocol.ReceivedMac],(byte)parParseResult[1],"");
                }
            } else if (this.ReceivedProtocol.Data.Length == 16){
                // A Data of exactly 16 characters carries only the MAC, so the result gets 255 as
                // its byte and an empty string. Lengths of 17, or under 16, match neither branch
                // and leave CelsiusI2CResult as it was.
                parParamsMessage = new object[1];
                parParamsMessage[0] = (ulong)0;
                parParseResult = parParamsMessage;

                parParseResult = PWCommandFactory.Instance.ParseData(this.ReceivedProtocol.Data, parParseResult);
                this.ReceivedProtocol.ReceivedMac = (ulong)parParseResult[0];
                CelsiusI2CResult = new PWCelsiusBasicI2CResult(NetworkInterface[this.ReceivedProtocol.ReceivedMac], (byte)255, "");
            }
        }

        public PWCelsiusBasicI2CResult CelsiusI2CResult { get; private set; }

        #endregion

        #region IReceivableCommand Members

        public IReceivedProtocol ReceivedProtocol { get; private set; }
        public PWNetworkInterface NetworkInterface { get; private set; }

        #endregion

        #region ICommand Members

        public string CommandNumber
        {
            // Looked up by the interface type, not by this class, so every implementation of
            // ICelsiusSendI2CDataReply shares one command number.
            get { return ProtocolDefinition.Instance.GetCommandNumberFromInterface(typeof(ICelsiusSendI2CDataReply)); }
        }

        #endregion

        #region IProtocolVersioned Members

        public virtual PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(2, 6); }
        }

        #endregion
    }
}
