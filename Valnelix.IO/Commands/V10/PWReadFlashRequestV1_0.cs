/*
 * Builds and sends a flash read request that runs in one or more parts. SetExtraParameters must
 * run first: it sets the start address and part count and creates the result object. Each
 * SendCurrentPart call encodes the MAC id and that part's address into Data and registers
 * PartReceived as the reply filter. GetStringToSend then frames Data with header, command and CRC.
 * The caller advances with PrepareNextPart while SendCurrentPart returns true. Every accepted
 * reply is added to the shared ReadResult.
 */
using System;

using Valnelix.IO.Utilities;
using Valnelix.IO.Results.Flash;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Results;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.V10
{
    internal class PWReadFlashRequestV1_0 : IReadFlashRequest
    {
        /// <summary>
        /// Stays empty until SendCurrentPart fills it, so a string built before then holds only the
        /// command and its CRC.
        /// </summary>
        string Data = string.Empty;
        private string Command = "0048";
        public uint StartFlash { get; private set; }

        public PWAbstractReadFlashResult ReadResult { get; private set; }

        public PWSimpleVersion Version
        {
            get
            {
                return new PWSimpleVersion(1, 0);
            }
        }

        public IRequestProtocol RequestProtocol { get; set; }

        public PWCommandResult CommandResult { get; set; }

        public string ErrorMessage { get; set; }

        public bool ExecuteAlone
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Stays one until SetExtraParameters overrides it.
        /// </summary>
        private ushort _partCount = 1;
        public ushort PartCount
        {
            get
            {
                return this._partCount;
            }
        }

        public ushort PartIndex
        {
            get;
            private set;
        }

        public ulong CommandHandle { get; set; }

        public int PostSendDelay
        {
            get
            {
                // Reads through RequestProtocol.Sender, so both must be set before the delay is
                // read.
                return this.RequestProtocol.Sender.Settings.SendPowerMeterLogRequestDelay;
            }
        }

        public Type ReplyType
        {
            get
            {
                return typeof(PWReadFlashReplyV1_0);
            }
        }

        public Valnelix.IO.DataTypes.PWRequestPriority DefaultPriority
        {
            get
            {
                return Valnelix.IO.DataTypes.PWRequestPriority.Normal;
            }
        }

        public Valnelix.IO.Results.PWCommandResultEventArgs GetNewResultEventArgs()
        {
            return new Valnelix.IO.Results.PWCommandResultEventArgs(this.RequestProtocol.Tag, this.PartIndex, this.PartCount, this.RequestProtocol.Retries, this.RequestProtocol.CommandState, this.CommandResult, this.ErrorMessage);
        }

        public string GetStringToSend()
        {
            // The CRC covers only command and data; the header and the trailing CRLF fall outside
            // it.
            return this.RequestProtocol.HeaderString + this.Command + this.Data + Valnelix.IO.Utilities.CRC16.GetCRC16(this.Command + this.Data) + "\r\n";
        }

        public bool SendCurrentPart()
        {
            var timeout = 3000;
            // The 3000 default is always replaced by the sender setting.
            timeout = RequestProtocol.Sender.Settings.SendPowerMeterLogRequestTimeout;

            // Each part is 32 addresses further on; for example StartFlash 0x1000 with PartIndex 2
            // gives 0x1000 + 64 = 0x1040.
            Data = RequestProtocol.BuildData(RequestProtocol.Sender.MacId, (uint)((this.PartIndex * 4 * 8) + (long)this.StartFlash));

            this.RequestProtocol.SendCommandToPort(timeout, false, new Valnelix.IO.Protocols.Base.ReceivedProto.PWCommandFilterItem<Valnelix.IO.Commands.Interfaces.Receivable.IReadFlashReply>(this.PartReceived));
            // Returns true while parts remain; with PartCount 3, PartIndex 1 gives 2 < 3 (true)
            // and PartIndex 2 gives false.
            return this.PartIndex + 1 < this.PartCount;
        }

        private void PartReceived(Interfaces.Receivable.IReadFlashReply pvReply)
        {
            // A reply with a null flash skips the address check and is still passed to
            // ParseAndAddData.
            if (pvReply.ReceivedFlash != null)
            {
                // A reply whose address differs from the current part's address is ignored, and
                // the command state is left unchanged.
                if (pvReply.ReceivedFlash.FlashAddress != (((this.PartIndex * 4 * 8) + (long)this.StartFlash)))
                {
                    //Flash Address not matching
                    return;
                }
            }
            this.ReadResult.ParseAndAddData(pvReply.ReceivedFlash);
            // After the last part the state becomes Success; otherwise it becomes Sending, so the
            // next part follows.
            if (this.PartIndex + 1 == this.PartCount)
            {
                //Gefinaliseerd
                this.RequestProtocol.CommandState = PWCommandState.Success;
            }
            else
            {
                //Nog niet klaar
                this.RequestProtocol.CommandState = PWCommandState.Sending;
            }
        }

        public void PrepareNextPart()
        {
            // Only increments; nothing here checks the index against PartCount.
            this.PartIndex++;
        }

        public void SetExtraParameters(params object[] pvParameters)
        {
            // Expects a boxed uint start address, a boxed int part count and a result Type with a
            // parameterless constructor.
            if (pvParameters.Length != 3) throw new System.ArgumentException("Invalid argument count, 3 arguments expected");
            if (!(pvParameters[0] is UInt32)) throw new ArgumentException("Invalid argument type. 1st argument should be of type UInt32");
            if (!(pvParameters[1] is int)) throw new ArgumentException("Invalid argument type. 2nd argument should be of type int (part count)");
            if (!(pvParameters[2] is Type)) throw new ArgumentException("Invalid argument type. 3th argument should be of type 'type'");

            this.StartFlash = (uint)pvParameters[0];
            var PartCount = (int)pvParameters[1];
            // An unchecked cast truncates large counts; for example 70000 becomes 4464.
            this._partCount = (ushort)PartCount;
            Type type = pvParameters[2] as Type;
            // The same instance is stored in both properties, so the event args carry the
            // accumulated flash data.
            this.CommandResult = this.ReadResult = (PWAbstractReadFlashResult)Activator.CreateInstance(type);
        }

        public ulong GetHandle()
        {
            return CommandHandle;
        }

        public ulong GetTargetMacId()
        {
            // Returns 0 when either the protocol or its sender is missing.
            return this.RequestProtocol != null ? (this.RequestProtocol.Sender != null ? this.RequestProtocol.Sender.MacId : 0) : 0;
        }
    }
}
