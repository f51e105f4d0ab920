/*
 * Builds and sends a request that sets a module's clock and its flash write address.
 * SetExtraParameters must supply a PWClockInfo and a bool before SendCurrentPart runs.
 * SendCurrentPart packs the clock fields and the chosen flash address into Data and sends with a
 * filter for ack replies. AckReceived marks success only for the set-year-month-and-flash-address
 * done code and treats every other ack as an error. ReplyType is null, so the outcome arrives only
 * through AckReceived.
 */
using System;
using Valnelix.IO.Queue;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Utilities;
using Valnelix.IO.Results;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.Commands.Interfaces.Receivable;

namespace Valnelix.IO.Commands.V20
{
    internal class PWSetClockAndFlashRequestV2_0 : ISetClockAndFlashRequest
    {
        #region Properties

        public PWClockInfo Clock { get; private set; }

        /// <summary>
        /// Revert back to factory settings (GlobalSettings.FLASH_ADDR_LOGDATA) instead of the current position
        /// </summary>
        public bool ResetFlash { get; private set; }

        #endregion

        #region ISendableCommand Members

        public IRequestProtocol RequestProtocol { get; set; }
        public PWCommandResult CommandResult { get; set; }
        public string ErrorMessage { get; set; }

        public bool ExecuteAlone { get { return false; } }
        public ushort PartCount { get { return _partCount; } }
        public ushort PartIndex { get; private set; }
        public ulong CommandHandle { get; set; }

        public int PostSendDelay { get { return RequestProtocol.Sender.Settings.SendSetYearMonthAndFlashAddressDelay; } }
        public Type ReplyType { get { return null; } }

        public PWRequestPriority DefaultPriority { get { return PWRequestPriority.Normal; } }

        public PWCommandResultEventArgs GetNewResultEventArgs()
        {
            return new PWCommandResultEventArgs(this.RequestProtocol.Tag, this.PartIndex, this.PartCount,
                this.RequestProtocol.Retries, this.RequestProtocol.CommandState, this.CommandResult, this.ErrorMessage);
        }

        public string GetStringToSend()
        {
            return this.RequestProtocol.HeaderString + this.Command + this.Data + CRC16.GetCRC16(this.Command + this.Data) + "\r\n";
        }

        private ushort _partCount = 1;
        private string Data = string.Empty;
        private string Command = "0016";

        public bool SendCurrentPart()
        {
            // The ResetFlash flag chooses between the two global flash addresses, and the chosen
            // value goes into Data as a uint.
            uint flashPos = this.ResetFlash ? GlobalSettings.FLASH_ADDR_LOGDATA : GlobalSettings.FLASH_ADDR;

            // Year is sent as an offset from 2000 in a single byte, so 2024 goes out as 24; years
            // outside 2000 to 2255 do not fit that byte. The minutes value and the time-of-day
            // fields are narrowed to the widths of their casts.
            this.Data = this.RequestProtocol.BuildData(this.RequestProtocol.Sender.MacId, (byte)(this.Clock.Year - 2000), (byte)this.Clock.Month, (UInt16)this.Clock.Minutes, flashPos,
                                                        (byte)this.Clock.Value.Hour, (byte)this.Clock.Value.Minute, (byte)this.Clock.Value.Second, (byte)this.Clock.DayOfTheWeek);

            this.RequestProtocol.SendCommandToPort(this.RequestProtocol.Sender.Settings.SendSetYearMonthAndFlashAddressTimeout, true, new PWCommandFilterItem<IAckReply>(this.AckReceived));

            return false;
        }

        public void AckReceived(IAckReply pvCommand)
        {
            if (pvCommand.Ack_Code == AckCode.HN_SETYEARMONTHANDFLASHADDRESS_DONE)
            {
                this.RequestProtocol.CommandState = PWCommandState.Success;
            }
            else
            {
                this.ErrorMessage = "Invalid ACK reply";
                this.RequestProtocol.CommandState = PWCommandState.Error;
            }
        }

        public void PrepareNextPart()
        {
            throw new NotSupportedException();
        }

        public void SetExtraParameters(params object[] pvParameters)
        {
            // Parameters are positional and not checked. Index 0 must be the clock and index 1 the
            // reset flag. A wrong type throws InvalidCastException, and fewer than two arguments
            // throws IndexOutOfRangeException.
            this.Clock = (PWClockInfo)pvParameters[0];
            this.ResetFlash = (bool)pvParameters[1];
        }

        #endregion

        public ulong GetHandle()
        {
            return CommandHandle;
        }

        public PWSimpleVersion         Version             { get { return new PWSimpleVersion(2, 0); } }
    }
}
