/*
 * Parses a version 2.6 reply that carries a module MAC followed by eight EnOcean ids, and turns it
 * into a result for that module. When the data has the wrong length or names an unknown module, it
 * logs the problem and puts the request that was sent into the Error state. A result is built only
 * when the module is a StealthZE with a PWStealthZEInterface attached. For any other module type,
 * Result stays null and no error is recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Network;
using Valnelix.IO.Results;
using Valnelix.IO.Utilities;
using Valnelix.IO.Commands.Interfaces;
using Valnelix.IO.DataTypes;
namespace Valnelix.IO.Commands.V26
{
    [ProtocolVersionAttribute(2.6)]
    [CommandNumberAttribute("0117")]
    internal class PWEnOceanGetIdTableReplyV2_6 : IEnOceanGetIdTableReply
    {

        #region IReceivableCommand Members
    
        public PWEnOceanGetIdTableReplyV2_6(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
        {
            NetworkInterface = pvNetworkInterface;
            ReceivedProtocol = pvReceivedProtocol;
        }

        public virtual void ParseData()
        {
            // A length of 80 fits a UInt64 plus eight UInt32 values at two characters per byte: 16
            // + 8 × 8 = 80. Any other length stops parsing here.
            if (ReceivedProtocol.Data.Length != 80)
            {
                NetworkInterface.LogMessage("Invalid data length", PWMessageType.IOException);
                ReceivedProtocol.SentCommand.ErrorMessage = "Invalid data length";
                ReceivedProtocol.SentCommand.RequestProtocol.CommandState = PWCommandState.Error;
                return;
            }
            // The boxed template sets the type of each field: one UInt64 MAC, then eight UInt32
            // ids. The parser fills the values in that order.
            var objs = new Object[9] { (UInt64)0, (UInt32)0, (UInt32)0, (UInt32)0, (UInt32)0, (UInt32)0, (UInt32)0, (UInt32)0, (UInt32)0 };
            objs = PWCommandFactory.Instance.ParseData(ReceivedProtocol.Data, objs);
            var module = NetworkInterface.GetModuleByMacId((UInt64)objs[0]);
            if (module == null)
            {
                NetworkInterface.LogMessage("Enocean Id Table info of invalid module received", PWMessageType.IOException);
                ReceivedProtocol.SentCommand.ErrorMessage = "Result from unknown or deleted module";
                ReceivedProtocol.SentCommand.RequestProtocol.CommandState = PWCommandState.Error;
                return;
            }
            // Other module types fall through silently, with Result left null and ReceivedMac left
            // unset.
            if (module.ModuleType == PWModuleType.StealthZE && module.Specialized != null && module.Specialized is PWStealthZEInterface)
            {
                var ids = new List<uint>();
                // Indices 1 through 8 skip the MAC at index 0 and keep the table order of the ids.
                for (int i = 1; i <= 8; i++)
                {
                    ids.Add((UInt32)objs[i]);
                }
                Result = new PWEnOceanGetIdTableResult(module, ids);
                ReceivedProtocol.ReceivedMac = (UInt64)objs[0];
            }
        }

        public virtual PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(2, 6); }
        }

        #endregion

        #region IReceivableCommand Members


        public PWEnOceanGetIdTableResult Result { get; protected set; }

        public IReceivedProtocol ReceivedProtocol { get; private set; }

        public PWNetworkInterface NetworkInterface{ get; private set;
}

		#endregion

		#region IReceivableCommand Members


		public string CommandNumber
		{
			// The number is looked up from the receivable interface, not from the class attribute.
			get { return ProtocolDefinition.Instance.GetCommandNumberFromInterface(typeof(IEnOceanGetIdTableReply)); }
		}

		#endregion
	}
}
