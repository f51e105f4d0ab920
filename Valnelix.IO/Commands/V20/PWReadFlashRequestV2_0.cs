/*
 * Reads a block of flash from a module in one or more parts and collects the replies into a result
 * object of a type the caller chooses. SetExtraParameters must run first, because it sets the
 * start address and the part count and creates the result. For each part, SendCurrentPart works
 * out the address from the part index and sends with a reply filter. PartReceived adds matching
 * data to the result and sets the state to Sending, or to Success on the last part, and
 * PrepareNextPart advances the index.
 */
namespace Valnelix.IO.Commands.V20
{
    using System;
    using Valnelix.IO.Commands.Interfaces.Receivable;
    using Valnelix.IO.Commands.Interfaces.Sendable;
    using Valnelix.IO.DataTypes;
    using Valnelix.IO.Protocols.Base.ReceivedProto;
    using Valnelix.IO.Protocols.Interfaces;
    using Valnelix.IO.Results;
    using Valnelix.IO.Results.Flash;
    using Valnelix.IO.Utilities;

    internal class PWReadFlashRequestV2_0 : IReadFlashRequest 
    {
        #region Fields (5) 

        private ushort _partCount       = 1;
        private string Data             = string.Empty;
        private string Command          = "0048";

        #endregion

        #region Properties (15) 

        public uint StartFlash { get; private set; }
        public PWAbstractReadFlashResult ReadResult { get; private set; }

        /// <summary>Implemented to comply with the <seealso cref="ICommand"/> interface</summary>
        public PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(2, 0); }
        }
        public IRequestProtocol RequestProtocol { get; set; }
        public PWCommandResult CommandResult { get; set; }
        public string ErrorMessage { get; set; }

        /// <summary>Value determining if the command can will be executed <seealso cref="PWPendingAsyncList"/></summary>
        public bool ExecuteAlone
        {
            get
            {
                return false;
            }
        }
        public ushort PartCount
        { 
            get
            { 
                return this._partCount;
            }
        }

        public ushort PartIndex { get; private set; }

        public ulong CommandHandle { get; set; }

        public int PostSendDelay
        {
            // The delay after sending comes from the same sender setting that power meter log
            // requests use.
            get { return this.RequestProtocol.Sender.Settings.SendPowerMeterLogRequestDelay; }
        }

        public Type ReplyType
        {
            get { return typeof(PWReadFlashReplyV2_0); }
        }

        public PWRequestPriority DefaultPriority { get { return PWRequestPriority.Normal; } }

        #endregion

        #region Methods (8) 

        public PWCommandResultEventArgs GetNewResultEventArgs()
        { 
            return new PWCommandResultEventArgs(this.RequestProtocol.Tag, this.PartIndex, this.PartCount, this.RequestProtocol.Retries, this.RequestProtocol.CommandState, this.CommandResult, this.ErrorMessage);
        }

        public string GetStringToSend()
        {
            // Frame layout: header, command code, data, a CRC16 over the command code and data
            // only (not the header), then CR LF.
            return RequestProtocol.HeaderString + Command + this.Data + CRC16.GetCRC16(Command + this.Data) + "\r\n";
        }

        public bool SendCurrentPart()
        {
            int timeOut = 3000;
            timeOut = this.RequestProtocol.Sender.Settings.SendPowerMeterLogRequestTimeout;

            // Each part asks for an address 32 further on: with StartFlash 256, part 0 asks for
            // 256, part 1 for 288 and part 2 for 320.
            this.Data = RequestProtocol.BuildData(this.RequestProtocol.Sender.MacId, (uint)(this.PartIndex * 4 * 8 + this.StartFlash));
            RequestProtocol.SendCommandToPort(timeOut, true, new PWCommandFilterItem<IReadFlashReply>(this.PartReceived));

            // Returns true while parts remain after this one; with PartCount 3 it returns true for
            // indexes 0 and 1 and false for 2.
            return this.PartIndex + 1 < this.PartCount;
        }

        private void PartReceived(IReadFlashReply pvReply)
        {
            // A reply whose flash address differs from the one requested for the current part is
            // dropped and the state is left unchanged; a reply with no ReceivedFlash skips this
            // address check.
            if (pvReply.ReceivedFlash != null && pvReply.ReceivedFlash.FlashAddress != (this.PartIndex * 4 * 8 + this.StartFlash))
            {
                return;
            }

            this.ReadResult.ParseAndAddData(pvReply.ReceivedFlash);
            // Only the last part completes the command; every earlier part leaves it in Sending.
            if (this.PartIndex + 1 == this.PartCount)
            {
                RequestProtocol.CommandState = PWCommandState.Success;
            }
            else
            {
                RequestProtocol.CommandState = PWCommandState.Sending;
            }
        }
        
        public void PrepareNextPart()
        {
            this.PartIndex += 1;
        }

        public void SetExtraParameters(params object[] pvParameters)
        {
            // Expects exactly three values: a uint start address, an int part count and a Type.
            // Any mismatch throws before a field changes.
            if (pvParameters.Length != 3)
            { 
                throw new ArgumentException("Invalid argument count, 3 arguments expected");
            }

            if (!(pvParameters[0] is uint))
            {
                throw new ArgumentException("Invalid argument type. 1st argument should be of type UInt32");
            }

            if (!(pvParameters[1] is int))
            {
                throw new ArgumentException("Invalid argument type. 2nd argument should be of type int (part count)");
            }

            if (!(pvParameters[2] is Type))
            {
                throw new ArgumentException("Invalid argument type. 3th argument should be of type 'type'");
            }

            this.StartFlash = (uint)pvParameters[0];

            int partCount = (int)pvParameters[1];
            // The count is narrowed to ushort, the width that PartCount exposes.
            this._partCount = (ushort)partCount;

            Type pwReadResultType = pvParameters[2] as Type;
        
            // The type must derive from PWAbstractReadFlashResult and have a public parameterless
            // constructor. The same instance also becomes CommandResult, so the data PartReceived
            // adds is what CommandResult carries.
            this.CommandResult = this.ReadResult = (PWAbstractReadFlashResult)Activator.CreateInstance(pwReadResultType);
        }

        public ulong GetHandle()
        {
            return this.CommandHandle;
        }

        public ulong GetTargetMacId()
        {
            // Returns 0 while the request has no protocol or no sender.
            return this.RequestProtocol != null && this.RequestProtocol.Sender != null ? this.RequestProtocol.Sender.MacId : 0;
        }
        #endregion
    }
}
