/*
 * Gets or sets a module's Celsius device type with command 012B. SetExtraParameters must run
 * first: it chooses get or set and, for a set, the device type. SendCurrentPart then packs the MAC
 * id, that flag and the type narrowed to a byte into the payload. The send registers two reply
 * filters: AckReceived turns ACK codes into Success or Error, and ResponseReceived stores the
 * set-device-type result and marks Success. Both handlers write the same RequestProtocol state, so
 * whichever runs last decides it.
 */
using System;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.Queue;
using Valnelix.IO.Results;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Commands.V26
{
    internal class PWCelsiusGetSetDeviceTypeRequestV2_6 : ICelsiusGetSetDeviceTypeRequest
    {
        private ushort _partCount = 1;
        private String Data = String.Empty;
        private String Command = "012B";

        public bool IsGet { get; private set; }
        /// <summary>
        /// Only assigned when SetExtraParameters gets two elements; for a get it keeps its previous
        /// or default value, yet SendCurrentPart still packs it.
        /// </summary>
        public PWDeviceType DeviceType { get; private set; }
        public bool IsForced { get; private set; }

        #region ISendableCommand Members

        public IRequestProtocol RequestProtocol { get; set; }

        public PWCommandResult CommandResult { get; set; }

        public string ErrorMessage { get; set; }

        public bool ExecuteAlone
        {
            get { return false; }
        }

        public ushort PartCount
        {
            get { return _partCount; }
        }

        public ushort PartIndex
        {
            get;
            private set;
        }


        public ulong CommandHandle { get; set; }

        public int PostSendDelay {
            get { return RequestProtocol.Sender.Settings.ZeroDelay; }
        }

        public Type ReplyType
        {
            get
            {
                // Only a get names a reply type; a set returns null.
                if (IsGet)
                {
                    return typeof(PWCelsiusSetDeviceTypeReplyV2_6);
                }
                return null;
            }
        }

        public PWRequestPriority DefaultPriority
        {
            get { return PWRequestPriority.Normal; }
        }

        public PWCommandResultEventArgs GetNewResultEventArgs() {
            return new PWCommandResultEventArgs(RequestProtocol.Tag, PartIndex, PartCount, RequestProtocol.Retries, RequestProtocol.CommandState, CommandResult, ErrorMessage);
        }

        public string GetStringToSend() {
            return RequestProtocol.HeaderString + Command + Data + CRC16.GetCRC16(Command + Data) + "\r\n";
        }

        public bool SendCurrentPart()
        {
            // The (byte) cast keeps only the low 8 bits of the enum value.
            Data = RequestProtocol.BuildData(RequestProtocol.Sender.MacId, IsGet, (byte)DeviceType);

            RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.StandardTimeout, true,
                                                new PWCommandFilterItem<IAckReply>(AckReceived),
                                                new PWCommandFilterItem<ICelsiusSetDeviceTypeReply>(ResponseReceived));

            // No reply required
            return false;
        }

        public void ResponseReceived(ICelsiusSetDeviceTypeReply pvCommand)
        {
            // A null reply still marks Success and leaves CommandResult unchanged.
            if (pvCommand != null)
            {
                CommandResult = pvCommand.CelsiusSetDeviceTypeResult;
            }

            RequestProtocol.CommandState = PWCommandState.Success;
        }

        public void AckReceived(IAckReply pvCommand) {
            switch (pvCommand.Ack_Code) {
                case AckCode.HN_DEFAULT_ACK:
                    RequestProtocol.CommandState = PWCommandState.Success;
                    break;
                case AckCode.HN_DEFAULT_NACK:
                    ErrorMessage = "Invalid ACK reply (HN_DEFAULT_NACK)";
                    RequestProtocol.CommandState = PWCommandState.Error;
                    break;
                // HN_OK leaves both the state and the error message as they were.
                case AckCode.HN_OK:
                    break;
                default:
                    ErrorMessage = "Invalid ACK reply";
                    RequestProtocol.CommandState = PWCommandState.Error;
                    break;
            }
        }

        public void PrepareNextPart()
        {
            throw new NotImplementedException();
        }

        public void SetExtraParameters(params object[] pvParameters)
        {
            // The first element decides the expected count: true needs exactly one element, and
            // anything else, false or a non-bool, needs exactly two. An empty array throws
            // IndexOutOfRangeException here.
            if ((pvParameters[0] is bool) && (bool)pvParameters[0])
            {
                if (pvParameters.Length != 1)
                    throw new ArgumentException("Only one parameter allowed if TRUE (GET)", "pvParameters");
            }
            else {
                if (pvParameters.Length != 2)
                    throw new ArgumentException("Only two parameter allowed if first FALSE (SET)", "pvParameters");
            }

            // A non-bool first element passes the two-element check but fails this cast with
            // InvalidCastException. A second element that is not a PWDeviceType fails the cast
            // below.
            this.IsGet = (bool)pvParameters[0];
            if (pvParameters.Length == 2)
            {
                this.DeviceType = (PWDeviceType)pvParameters[1];
            }

        }

        public ulong GetHandle()
        {
            return CommandHandle;
        }

        #endregion

        #region IPWVersion Members
        public PWSimpleVersion Version { get { return new PWSimpleVersion(2, 6); } }
        #endregion

    }
}
