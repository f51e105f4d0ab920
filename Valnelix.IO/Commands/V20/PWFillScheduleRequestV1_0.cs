/*
 * Sends the fill-schedule command carrying one switch value for a module. SetExtraParameters
 * accepts one int and hands it to SwitchValue, which turns it into a hex string using the sending
 * module's calibration. SendCurrentPart builds the data from the sender's MAC plus that hex
 * string, then sends it. AckReceived turns the acknowledgement into Success or Error.
 * RequestProtocol must be set before SetExtraParameters, because the setter reads the sender for
 * positive and invalid values. ReplyType is null, so the only reply handled is the ack routed to
 * AckReceived.
 */
using System;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Utilities;
using Valnelix.IO.Data;
using Valnelix.IO.Commands.V10;
using Valnelix.IO.Results;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Commands.Interfaces.Receivable;

namespace Valnelix.IO.Commands.V20
{
    internal class PWFillScheduleRequestV1_0 : IFillScheduleRequest
    {

        #region Fields

        private UInt16                  _partCount              = 1; //should be one.
        private String                  Data                    = String.Empty;
        /// <summary>
        /// Command number written ahead of the data in the frame and included in its CRC.
        /// </summary>
        private String                  Command                 = "0059";

        #endregion

        #region ISendableCommand Members

        public IRequestProtocol RequestProtocol { get; set; }

        public PWCommandResult CommandResult { get; set; }

        public String ErrorMessage { get; set; }

        public int SwitchValue
        {
            get
            {
                return _switchValue;
            }
            private set
            {
                // The raw value is stored before it is checked. After a rejected value,
                // SwitchValue therefore returns that value while _hexSwitchValue keeps what it
                // held before.
                this._switchValue = value;
                if (_switchValue == -1)
                {
                    this._hexSwitchValue = "FFFF";
                    return;
                }
                if (_switchValue == 0)
                {
                    this._hexSwitchValue = "0000";
                    return;
                }
                // Values from 1 to 65534 are converted: watts become corrected pulses per second,
                // then raw pulses using the module's calibration offsets and gains, then hex.
                // 65535 itself falls through to the error branch.
                if (_switchValue > 0 && _switchValue < UInt16.MaxValue)
                {
                    // The cast requires the sender's Specialized object to be a PWNRInterface; any
                    // other type throws InvalidCastException.
                    PWNRInterface Interface = (PWNRInterface)this.RequestProtocol.Sender.Specialized;
                    Double correctedPulses = CalcPulses.WattToCorrectedPulses(_switchValue, PowerConsumptionTimeSpan.OneSecond);
                    UInt16 tValue = (UInt16)CalcPulses.UncorrectPulses(correctedPulses, PowerConsumptionTimeSpan.OneSecond, PowerConsumptionTimeSpan.OneSecond, Interface.Calibration.OffsetNoise, Interface.Calibration.OffsetTotal, Interface.Calibration.GainA, Interface.Calibration.GainB);

                    this._hexSwitchValue = PWHexEncoding.UInt16ToHexString(tValue);
                }
                else
                {
                    RequestProtocol.Sender.NetworkInterface.LogMessage("Schedule formatting invalid.", PWMessageType.IOException);
                    throw new ArgumentException("Invalid value provided as schedule value. Value should be between -1 and UInt16.MaxValue");
                }
            }
        }

        private String _hexSwitchValue;
        private int _switchValue;


        public Boolean ExecuteAlone
        {
            get { return false; }
        }

        public UInt16 PartCount
        {
            get { return this._partCount; }
        }


        public UInt16 PartIndex { get; private set; }


        public UInt64 CommandHandle { get; set; }

        public Int32 PostSendDelay 
        {
            get 
            {
                // Read from the sender's settings on every access, so a changed setting applies to
                // later sends.
                return this.RequestProtocol.Sender.Settings.SendFillScheduleDelay;
            }
        }

        public Type ReplyType 
        {
            get { return null; }
        }

        public PWRequestPriority DefaultPriority
        {
            get { return PWRequestPriority.Normal; }
        }
        #endregion

        #region ISendableCommand Members



        public PWCommandResultEventArgs GetNewResultEventArgs()
        {
            return new PWCommandResultEventArgs(this.RequestProtocol.Tag, this.PartIndex, this.PartCount, this.RequestProtocol.Retries, this.RequestProtocol.CommandState, this.CommandResult, this.ErrorMessage);
        }

        public string GetStringToSend()
        {
            // Frame layout is header, command number, data, then a CRC16 computed over command
            // number and data only, then CR LF.
            return this.RequestProtocol.HeaderString + this.Command + this.Data + CRC16.GetCRC16(this.Command + this.Data) + "\r\n";
        }

        public bool SendCurrentPart()
        {
            // Data is rebuilt on each send, so a repeat send carries the same MAC and switch value
            // instead of appending them again.
            this.Data = this.RequestProtocol.BuildData(this.RequestProtocol.Sender.MacId);
            this.Data += this._hexSwitchValue;
            // The filter passes only IAckReply replies to AckReceived, and the timeout comes from
            // the sender's settings.
            this.RequestProtocol.SendCommandToPort(this.RequestProtocol.Sender.Settings.SendFillScheduleTimeout, true, new IPWCommandFilterItem[]{
                new PWCommandFilterItem<IAckReply>(AckReceived)
            });
            return false;
        }

        private void AckReceived(IAckReply pvAck)
        {
            // Only the fill-switch-schedule ack code counts as success. Any other ack code marks
            // the command as failed with a fixed message. CommandResult stays null in both cases.
            if (pvAck.Ack_Code == AckCode.HN_ACKFILLSWITCHSCHEDULE)
            {
                this.CommandResult = null;
                this.RequestProtocol.CommandState = PWCommandState.Success;
            }
            else
            {
                this.CommandResult = null;
                this.ErrorMessage = "Invalid ack received";
                this.RequestProtocol.CommandState = PWCommandState.Error;
            }
        }

        public void PrepareNextPart()
        {
            throw new NotImplementedException();
        }

        #endregion

        #region ICommand Members

        public void SetExtraParameters(params object[] pvParameters)
        {
            // Exactly one argument boxed as int is accepted. A long or short fails the type check
            // even if its value would fit.
            if (pvParameters.Length != 1)
                throw new ArgumentException("Invalid argument count. One argument expected");

            if (!(pvParameters[0] is int))
                throw new ArgumentException("Invalid argument type. Argument of type int expected");

            // Goes through the SwitchValue setter, which does the range check and conversion and
            // may throw ArgumentException.
            this.SwitchValue = (int)pvParameters[0];
            return;
        }

        public UInt64 GetHandle()
        {
            return this.CommandHandle;
        }

        public PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(1, 0); }
        }
        #endregion
    }
}
