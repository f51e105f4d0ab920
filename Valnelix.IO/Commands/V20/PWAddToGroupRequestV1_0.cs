/*
 * Sends request 0045, which asks for a module to be added to a broadcast group, and turns the
 * acknowledgement into a command state. SetExtraParameters must be called first with the group MAC
 * id, a task id byte and a port mask other than None. SendCurrentPart packs the sender's MAC and
 * these three values into Data, then sends it with the broadcast-group timeout and an IAckReply
 * filter. AckReceived sets CommandState to Success or Error, giving an error message for the two
 * failure cases. No result object is produced: CommandResult is null on every path.
 */
using System;
using Valnelix.IO.Commands.Interfaces;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Queue;
using Valnelix.IO.Results;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Commands.V20
{
    internal partial class PWAddToGroupRequestV1_0 : IAddToGroupRequest
    {
        public PWAddToGroupRequestV1_0()
        {
        }

        public UInt64 GroupMacId { get; private set; }   
        public Byte TaskId { get; private set; }
        public PWPortMask PortMask { get; private set; }

        #region Properties
        public IRequestProtocol RequestProtocol { get; set; }
        public PWCommandResult CommandResult { get; set; }
        public string ErrorMessage { get; set; }
        public bool ExecuteAlone { get { return false; } }
        public ushort PartCount { get { return _partCount; } }
        public ushort PartIndex { get; private set; }
        public UInt64 CommandHandle { get; set; }
        public int PostSendDelay
        {
            get
            {
                // Read from the sender's settings on every access, so RequestProtocol and its
                // Sender must be set first.
                return RequestProtocol.Sender.Settings.SendAddToBroadcastGroupDelay;
            }
        }
        public Type ReplyType { get { return null; } }
        ///////////////
        // Fields    //
        ///////////////
        ushort _partCount = 1;

        string Data = string.Empty;
        string Command = "0045";

        #endregion

        //////////////
        // Methods  //
        //////////////
        #region Methods

        #region IPWQueueable members
        public PWRequestPriority DefaultPriority
        {
            get
            {
                return PWRequestPriority.Normal;
            }
        }
        #endregion

        public PWCommandResultEventArgs GetNewResultEventArgs()
        {
            return new PWCommandResultEventArgs(RequestProtocol.Tag, PartIndex, PartCount,
                RequestProtocol.Retries, RequestProtocol.CommandState, CommandResult, ErrorMessage);
        }

        public string GetStringToSend()
        {
            return RequestProtocol.HeaderString + Command + Data + CRC16.GetCRC16(Command + Data) + "\r\n";
        }

        public bool SendCurrentPart()
        {                                             
            // The port mask is widened to UInt64 for BuildData. Before SetExtraParameters runs,
            // the group MAC, task id and mask hold their default values.
            Data = RequestProtocol.BuildData(RequestProtocol.Sender.MacId, GroupMacId, TaskId, (UInt64)PortMask);

            RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.SendAddToBroadcastGroupTimeout, true,
                new PWCommandFilterItem<IAckReply>(AckReceived));
            return false;
        }

        public void SetExtraParameters(params object[] pvParameters)
        {
            // Exact boxed types are required in the order UInt64, Byte, PWPortMask. For example,
            // passing an int for the task id, or a long for the group MAC, is rejected even when
            // the value would fit.
            if (pvParameters.Length != 3)
            {
                throw new ArgumentException("Invalid argument count, three arguments expected");
            }
            if (!(pvParameters[0] is UInt64))
            {
                throw new ArgumentException("Invalid argument type. First argument should be of type UInt64");
            }
            if (!(pvParameters[1] is Byte))
            {
                throw new ArgumentException("Invalid argument type. Second argument should be of type Byte");
            }
            if (!(pvParameters[2] is PWPortMask))
            {
                throw new ArgumentException("Invalid argument type. Third argument should be of type PWPortMask");
            }

            GroupMacId = (UInt64)pvParameters[0];
            TaskId = (Byte)pvParameters[1];
            PortMask = (PWPortMask)pvParameters[2];
            
            // A mask of None selects no port, so it is refused.
            if (PortMask == PWPortMask.None)
            {
                throw new ArgumentException("Invalid portmask argument. Specify a valid portmask");
            }
        }

        public ulong GetHandle()
        {
            return CommandHandle;
        }
        #endregion

        #region IVersionable Members

        public PWSimpleVersion Version { get { return new PWSimpleVersion(1, 0); } }

        #endregion

        #region Callback methods
        void AckReceived(IAckReply pvAck)
        {
            // Only HN_GROUPMAC_ADDED counts as success. HN_GROUPMAC_NOT_ADDED and every other code
            // end in Error, each with its own message.
            if (pvAck.Ack_Code == AckCode.HN_GROUPMAC_ADDED)
            {
                CommandResult = null;
                RequestProtocol.CommandState = PWCommandState.Success;
            }
            else if (pvAck.Ack_Code == AckCode.HN_GROUPMAC_NOT_ADDED)
            {
                CommandResult = null;
                ErrorMessage = "Module not added to broadcast group";
                RequestProtocol.CommandState = PWCommandState.Error;
            }
            else
            {
                CommandResult = null;
                ErrorMessage = "Invalid ACK reply";
                RequestProtocol.CommandState = PWCommandState.Error;
            }
        }
        #endregion
    }
}
