/*
 * Sends a reset request whose data carries the sender's MAC, module type and timeout, and finishes
 * it in one of two ways depending on the module type. An MC sender registers no reply handler, so
 * its request ends through SendResetRequestTimeout. Any other sender registers AckReceived, which
 * sets success or error from the role change ack.
 */
using System;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Queue;
using Valnelix.IO.Results;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Commands.V10;
using Valnelix.IO.Protocols.Base.ReceivedProto;

namespace Valnelix.IO.Commands.V21
{
    internal class PWResetRequestV1_1 : PWResetRequestV1_0
    {
        #region ISendableCommand Members

        public override bool SendCurrentPart()
        {
            // The stick gets no ack filter, so it completes on timeout; other nodes finish on a
            // role change ack.
            if (this.RequestProtocol.Sender.ModuleType == PWModuleType.MC)
            {
                // Both branches build the same data; only the registered filter differs.
                Data = RequestProtocol.BuildData(RequestProtocol.Sender.MacId, (byte)RequestProtocol.Sender.ModuleType, TimeOut);
                RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.SendResetRequestTimeout, true);
            }
            else {
                Data = RequestProtocol.BuildData(RequestProtocol.Sender.MacId, (byte)RequestProtocol.Sender.ModuleType, TimeOut);
                RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.SendResetRequestTimeout, true, new PWCommandFilterItem<IAckReply>(AckReceived));
            }

            // No reply required
            return false;
        }

        #endregion

        #region IPWVersion Members
        public override PWSimpleVersion Version { get { return new PWSimpleVersion(1, 1); } }
        #endregion

        public void AckReceived(IAckReply pvCommand) {
            // Ack codes other than these two leave the state unchanged and the command waits.
            if (pvCommand.Ack_Code == AckCode.HN_REPLYROLECHANGED_OK) {
                RequestProtocol.CommandState = PWCommandState.Success;
            } else if (pvCommand.Ack_Code == AckCode.HN_REPLYROLECHANGED_NOT_OK) {
                // Only a negative role change ack fails the command, and ErrorMessage then carries
                // the reason.
                ErrorMessage = "Node acked negative";
                RequestProtocol.CommandState = PWCommandState.Error;
            }
        }
    }
}
