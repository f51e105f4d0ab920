/*
 * Asks one module for its Celsius status information in a single part. SendCurrentPart builds the
 * data from the sender's MAC and sends it with a filter that routes the matching reply to
 * StatusInformationReceived. That method stores the reply's status as the command result and marks
 * the command as successful.
 */
namespace Valnelix.IO.Commands.V26
{
    using System;
    using Valnelix.IO.Commands.Interfaces.Receivable;
    using Valnelix.IO.Commands.Interfaces.Sendable;
    using Valnelix.IO.DataTypes;
    using Valnelix.IO.Protocols.Base.ReceivedProto;
    using Valnelix.IO.Protocols.Interfaces;
    using Valnelix.IO.Results;
    using Valnelix.IO.Utilities;

    internal class PWCelsiusStatusInformationRequestV2_6 : ICelsiusStatusInformationRequest 
    {
        #region Fields (2) 

        private ushort _partCount       = 1;
        private string Data             = string.Empty;
        private string Command          = "0126";
        #endregion

        #region Properties (15) 

        public IRequestProtocol RequestProtocol { get; set; }
        public PWCommandResult CommandResult { get; set; }
        public string ErrorMessage { get; set; }

        /// <summary>Value determining if the command can will be executed <seealso cref="PWPendingAsyncList"/></summary>
        public bool ExecuteAlone { get { return false; } }

        public ushort PartCount { get { return this._partCount; } }

        public ushort PartIndex { get; private set; }

        public ulong CommandHandle { get; set; }

        /// <summary>
        /// Uses the sender's ZeroDelay setting as the delay after sending.
        /// </summary>
        public int PostSendDelay { get { return this.RequestProtocol.Sender.Settings.ZeroDelay; } }

        public Type ReplyType
        {
            get { return typeof (PWCelsiusStatusInformationReplyV2_6); }
        }

        public PWRequestPriority DefaultPriority { get { return PWRequestPriority.Normal; } }
        #endregion

        #region Methods (10) 

        public PWCommandResultEventArgs GetNewResultEventArgs()
        { 
            return new PWCommandResultEventArgs(this.RequestProtocol.Tag, this.PartIndex, this.PartCount, this.RequestProtocol.Retries, this.RequestProtocol.CommandState, this.CommandResult, this.ErrorMessage);
        }

        public string GetStringToSend()
        {
            // Header, command code, data, then a CRC16 computed over the command code and data
            // only, followed by CR LF.
            return RequestProtocol.HeaderString + Command + this.Data + CRC16.GetCRC16(Command + this.Data) + "\r\n";
        }

        public bool SendCurrentPart()
        {
            // The data is rebuilt on each call from the sender's MAC alone; no other parameter
            // goes into the request.
            this.Data = RequestProtocol.BuildData(this.RequestProtocol.Sender.MacId);

            RequestProtocol.SendCommandToPort(this.RequestProtocol.Sender.Settings.StandardTimeout, true, new PWCommandFilterItem<ICelsiusStatusInformationReply>(this.StatusInformationReceived));
            // Returns false because no part follows this one, which is why PrepareNextPart has
            // nothing to do.
            return false;
        }

        public void StatusInformationReceived(ICelsiusStatusInformationReply pvCommand)
        {
            // The reply's status object becomes CommandResult unchanged, and the state goes
            // straight to Success.
            this.CommandResult = pvCommand.CelsiusStatusInformation;
            RequestProtocol.CommandState = PWCommandState.Success;
        }

        public void PrepareNextPart()
        {
        }

        public void SetExtraParameters(params object[] pvParameters)
        {
            // Takes no parameters; any argument throws an ArgumentException naming pvParameters.
            if (pvParameters.Length != 0)
            { 
                throw new ArgumentException("Invalid argument count. No argument expected", "pvParameters");
            }
        }

        public ulong GetHandle()
        {
            return this.CommandHandle;
        }

        #endregion

        #region ICommand Members


        public PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(2, 6); }
        }
        #endregion
    }
}
