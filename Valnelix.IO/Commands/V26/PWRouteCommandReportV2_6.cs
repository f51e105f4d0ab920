using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;
using Valnelix.IO.Utilities;
using System;

namespace Valnelix.IO.Commands.V26
{
    /// <summary>
    /// This class parses the routed command report and makes the routed command report data available to interfaced systems
    /// </summary>
    class PWRouteCommandReportV2_6 : IRoutedCommandReport
    {
        public PWRouteCommandReportV2_6(Network.PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
        {
            NetworkInterface = pvNetworkInterface;
            ReceivedProtocol = pvReceivedProtocol;            
        }

        /// <summary>
        /// Data shorter than 26 characters gives a null Result. Data of at least 26 characters with
        /// a destination length under 20 leaves Result as it was.
        /// </summary>
        public virtual void ParseData()
        {
            //First we need to check if the full routed command has arrived. Otherwise we return an empty result
            if (this.ReceivedProtocol.Data.Length >= 26)
            {
                // The header holds the command id, the destination length in bytes, a 16-bit value
                // and the sender's mac.
                object[] header = PWCommandFactory.Instance.ParseData(ReceivedProtocol.Data, 
                    new object[] { (UInt16)0, (byte)0, (UInt16)0, (ulong)0 });
      
                UInt16 commandId = (UInt16)header[0];
                ulong fromMac = (ulong)header[3];
                this.ReceivedProtocol.ReceivedMac = (ulong)header[3];

                // A byte count becomes a hex-character count, for example 12 bytes become 24
                // characters.
                var destLen = (byte)header[1] * 2;
                
                if(destLen >= 20)
                {
                    //part of the string has already been received and parsed
                    var additionalDataLen = destLen - 20;
                    var additionalData = PWCommandFactory.Instance.ParseData(this.ReceivedProtocol.Data.Substring(26),
                        new object[] { new PWStringData(additionalDataLen) });

                    //Additional data may be actual data (like groupMac contained in a message to Broadcast groups). But old (1.9.1?) firmware may contain additional data
                    //without the actual data part of the message having a length given.
                    object[] payload = new object[] {(ushort)0, new PWStringData(0)};

                    // The 4 extra characters hold the 16-bit length field. When they are missing,
                    // the length is zero and the payload is empty.
                    if (this.ReceivedProtocol.Data.Length >= (26 + additionalDataLen + 4))
                    {
                       // Whatever follows the length field is taken as the payload, with its size
                       // derived from the data length rather than the length field.
                       payload[1] = new PWStringData((this.ReceivedProtocol.Data.Length - (26 + additionalDataLen + 4)));
                        payload = PWCommandFactory.Instance.ParseData(this.ReceivedProtocol.Data.Substring(26 + additionalDataLen), payload);
                    }
                    else
                    {
                        payload[0] = (UInt16)0 ;
                        ((PWStringData)payload[1]).SetData("");
                    }

                    // Routed application messages get a specialised result, which the star
                    // interface later recognises by a type cast.
                    if (commandId == 0x0135)
                        this.Result = new PWRoutedApplicationMessageResult(fromMac, commandId, (UInt16)header[2], (UInt16)payload[0], (PWStringData)additionalData[0], (PWStringData)payload[1]);
                    else
                        this.Result = new PWRoutedCommandResult(fromMac, commandId, (UInt16)header[2], (UInt16)payload[0], (PWStringData)additionalData[0], (PWStringData)payload[1]);
                }
            }
            else
            {
                this.Result = null;
            }
           
        }

        /// <summary>
        /// Gets the version that this class implements for the specified command number.
        /// </summary>
        /// <value>The version.</value>
        public virtual PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(2, 6); }
        }

        public IReceivedProtocol ReceivedProtocol
        {
            get;
            private set;
        }

        public Network.PWNetworkInterface NetworkInterface
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the command number that this class will respond to
        /// </summary>
        /// <value>The type of the command.</value>
        public string CommandNumber
        {
            get { return ProtocolDefinition.Instance.GetCommandNumberFromInterface(typeof(IRoutedCommandReport)); }
        }

        public PWRoutedCommandResult Result
        {
            get ;
            private set ;
        }

    }
}
