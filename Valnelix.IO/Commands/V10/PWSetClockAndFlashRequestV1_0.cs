/*
 * A single-part request that sets the sender module's clock and flash address. SetExtraParameters
 * must first receive a PWClockInfo and a bool. SendCurrentPart then builds the payload from the
 * sender's MAC, the clock's absolute hour, a flash address chosen by the bool, and the hour,
 * minute, second and weekday, and sends it with an ack handler. There is no reply type, so only
 * the ack code decides the outcome.
 */
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;
using Valnelix.IO.Utilities;
using System;

namespace Valnelix.IO.Commands.V10
{
   internal class PWSetClockAndFlashRequestV1_0 : ISetClockAndFlashRequest 
    {
        /// <summary>
        /// One part only: PrepareNextPart does nothing and SendCurrentPart returns false.
        /// </summary>
        private ushort _partCount = 1;
        private String Data = String.Empty;
        private string Command = "0016";

        public PWClockInfo Clock
        {
            get;
            private set;
        }

        public bool ResetFlash
        {
            get;
            private set;
        }

        public IRequestProtocol RequestProtocol
        {
            get;
            set;
        }

        public PWCommandResult CommandResult
        {
            get;
            set;
        }

        public String ErrorMessage
        {
            get;
            set;
        }

        public bool ExecuteAlone
        {
            get
            { 
                return false; 
            }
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

        public ulong CommandHandle
        {
            get;
            set;
        }

        public int PostSendDelay
        {
            get { return RequestProtocol.Sender.Settings.SendSetYearMonthAndFlashAddressDelay; }
        }

        public Type ReplyType
        {
            get { return null; }
        }

        public PWRequestPriority DefaultPriority
        {
            get { return PWRequestPriority.Normal; }
        }


        public PWCommandResultEventArgs GetNewResultEventArgs()
        {
            return new PWCommandResultEventArgs(RequestProtocol.Tag, PartIndex, PartCount, RequestProtocol.Retries, RequestProtocol.CommandState, CommandResult, ErrorMessage);
        }

        public string GetStringToSend()
        {
            return RequestProtocol.HeaderString + Command + Data + CRC16.GetCRC16(Command + Data) + "\r\n";
        }

        public bool SendCurrentPart()
        {
            // True selects the log-data flash address and false the default one; both are
            // GlobalSettings constants.
            uint flashAddress = (ResetFlash ? GlobalSettings.FLASH_ADDR_LOGDATA : GlobalSettings.FLASH_ADDR);

            // The argument order here sets the field order in the payload. Hour, minute, second
            // and weekday are each narrowed to a byte.
            Data = RequestProtocol.BuildData(RequestProtocol.Sender.MacId, Clock.ToAbsHour(), flashAddress,
                                (byte)(Clock.Value.Hour), (byte)Clock.Value.Minute, (byte)Clock.Value.Second, (byte)Clock.DayOfTheWeek);

            RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.SendSetYearMonthAndFlashAddressTimeout, true, new PWCommandFilterItem<Interfaces.Receivable.IAckReply>(AckReceived));
            return false;
        }
        public void AckReceived(Interfaces.Receivable.IAckReply pvCommand)
        {
            // Only the dedicated done code counts as success. Any other code, including a plain
            // OK, fails the command.
            if (pvCommand.Ack_Code == AckCode.HN_SETYEARMONTHANDFLASHADDRESS_DONE)
            {
                RequestProtocol.CommandState = PWCommandState.Success;
            }
            else
            {
                ErrorMessage = "Invalid ACK reply";
                RequestProtocol.CommandState = PWCommandState.Error;
            }
        }

        public void PrepareNextPart()
        {
        }

        /// <summary>
        /// No count or type check is made: fewer than two parameters throws an index exception, and
        /// wrong types throw an invalid cast exception.
        /// </summary>
        public void SetExtraParameters(params object[] pvParameters)
        {
            Clock = (PWClockInfo)pvParameters[0];
            ResetFlash = (bool)pvParameters[1];
        }

        public ulong GetHandle()
        {
            return CommandHandle;
        }

        public PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(1, 0); }
        }
    }
}
