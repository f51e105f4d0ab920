/*
 * Uploads the stream given to SetExtraParameters to the device. SendCurrentPart first sends the
 * framed prepare command with an ack filter and the prepare timeout, then switches the network
 * interface to raw mode and pushes the stream with a checksum XModem sender. Raw replies come in
 * through an event handler that stores the text in _LastData and signals _dataEvent.
 * WriteCommBlock resets that event and ReadCommBlock waits on it, so each send is paired with a
 * bounded wait for the next reply. The whole transfer runs inside one SendCurrentPart call, after
 * which the interface returns to default mode and the command state and prepared image size are
 * recorded.
 */
using System;
using System.Linq;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.Commands.Interfaces;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;
using System.IO;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Communication;
using Valnelix.IO.DataTypes.EventArguments;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Utilities;


namespace Valnelix.IO.Commands.V10
{
    class PWEswImagePrepareRequestV1_0 : IESWPrepareRequest, IESWPrepare
    {
        /// <summary>
        /// Control bytes of the XModem exchange; each data block starts with SOH.
        /// </summary>
        private enum CONTROLCHARS
        {
            SOH = 0x01,
            EOT = 0x04,
            ACK = 0x06,
            NAK = 0x15,
            ETB = 0x17,
            CAN = 0x18,
            C = 0x43
        }

        /// <summary>
        /// Rebuilt from the interface's MAC id in SendCurrentPart; appended after Command and
        /// covered by the CRC.
        /// </summary>
        String Data = string.Empty;
        String Command = "000B";
        /// <summary>
        /// Bounds the wait for the opening NAK, the consecutive failures per block and the EOT
        /// repeats.
        /// </summary>
        const int RETRIES = 30;
        const char ASCII_CAN = (char)0x18;
        const char ASCII_NAK = (char)0x15;
        const char ASCII_ACK = (char)0x06;
        const char ASCII_EOT = (char)0x04;
        /// <summary>
        /// Number of the next XModem block; getFileBlock advances it after each block, so numbers
        /// run 1 to 254 and then restart at 1.
        /// </summary>
        byte _PacketNr = 0x1;
        /// <summary>
        /// Cached part count; zero means it has not been computed yet.
        /// </summary>
        private ushort _partCount;

        /// <summary>
        /// Created unsignalled; the raw-data handler sets it and ReadCommBlock waits on it.
        /// </summary>
        private System.Threading.ManualResetEvent _dataEvent;
        /// <summary>
        /// Most recent raw reply text; a newer reply overwrites it even if it was never read.
        /// </summary>
        private String _LastData;

        public PWEswImagePrepareRequestV1_0()
            : base()
        {
            _dataEvent = new System.Threading.ManualResetEvent(false);
            _LastData = string.Empty;
        }

        #region IESWImageRequest Members

        public Stream Image { get; private set; }

        #endregion

        #region ICommand Members

        public Type SendRequestType
        {
            get { return typeof(PWEswImageSendRequestV1_0); }
        }

        public Type SendReplyType
        {
            get { return typeof(PWEswImageSendReplyV1_0); }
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

        public string ErrorMessage
        {
            get;
            set;
        }

        public bool ExecuteAlone
        {
            get { return true; }
        }

        #endregion

        #region ISendableCommand Members

        /// <summary>
        /// One more than the number of 128-byte blocks, computed on first read and then cached. For
        /// a 300-byte image, 300/128 = 2.34 rounds up to 3, giving 4. Throws until a readable Image
        /// is set, so SetExtraParameters must come first.
        /// </summary>
        public ushort PartCount
        {
            get {
                if (this._partCount == 0)
                {
                    if (this.Image != null && this.Image.CanRead)
                    {
                        this._partCount = (ushort)(1 + Math.Ceiling((double)(this.Image.Length / 128d)));
                    }
                    else
                        throw new InvalidOperationException("PartCount is only available if Image is set and readable");
                }
                return this._partCount;
            }
        }

        /// <summary>
        /// Counts blocks built by getFileBlock, including the first block, which is built before
        /// any ACK arrives.
        /// </summary>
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

        /// <summary>
        /// Read from the sender settings on every access, so RequestProtocol and its Sender must
        /// already be set.
        /// </summary>
        public int PostSendDelay
        {
            get { return RequestProtocol.Sender.Settings.SendPrepareEswImageDelay; }
        }

        public Type ReplyType
        {
            get { return null; }
        }

        #endregion

        #region IPWQueueable Members

        public PWRequestPriority DefaultPriority
        {
            get { return PWRequestPriority.Immediately; }
        }

        #endregion

        #region IPWCommand Members

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing) 
            {
                this._dataEvent.Close();
            }
        }

        /// <summary>
        /// PartCount is read here, so this throws if no readable Image is set.
        /// </summary>
        public PWCommandResultEventArgs GetNewResultEventArgs()
        {
            return new PWCommandResultEventArgs(
                    this.RequestProtocol.Tag,
                    this.PartIndex,
                    this.PartCount,
                    this.RequestProtocol.Retries,
                    this.RequestProtocol.CommandState,
                    this.CommandResult,
                    this.ErrorMessage
                );
        }

        /// <summary>
        /// Frame layout is header, command code, data, CRC16 over command plus data only (the
        /// header is excluded), then CRLF.
        /// </summary>
        public string GetStringToSend()
        {
            return
                this.RequestProtocol.HeaderString +
                this.Command +
                this.Data +
                CRC16.GetCRC16(this.Command + this.Data) +
                "\r\n";
        }

        /// <summary>
        /// Runs the whole transfer in one call and returns false to report that no parts remain.
        /// The raw handler is attached before raw mode is entered and detached only after default
        /// mode is restored. On success the image length is recorded as LastPreparedImageSize and
        /// the state becomes Success; on failure 0 is recorded and the state becomes Error.
        /// </summary>
        public bool SendCurrentPart()
        {
            // Data must be set before sending because GetStringToSend appends it to the frame.
            this.Data = this.RequestProtocol.BuildData(RequestProtocol.NetworkInterface.MacId);

            //The prepare command; we need the ack
            this.RequestProtocol.SendCommandToPort(
                this.RequestProtocol.Sender.Settings.SendEswImagePrepareTimeout,
                true,
                new PWCommandFilterItem<IAckReply>(AckReceived)
                );
            this.RequestProtocol.NetworkInterface.OnRawDataReceived += new EventHandler<RawDataReceivedEventArgs>(NetworkInterface_OnRawDataReceived);
            //NIF in RAW state
            this.RequestProtocol.NetworkInterface.SetCommunicationMode(PWAbstractSerialInterface.SerialCommunicationMode.Raw);
            //Image position should start at zero
            this.Image.Position = 0;
            //Send using the xModem protocol
            bool success = this.XModemSend(Image);
            this.RequestProtocol.NetworkInterface.SetCommunicationMode(PWAbstractSerialInterface.SerialCommunicationMode.Default);
            // Removal with a new delegate works because delegates for the same method on the same
            // instance compare equal.
            this.RequestProtocol.NetworkInterface.OnRawDataReceived -= new EventHandler<RawDataReceivedEventArgs>(NetworkInterface_OnRawDataReceived);

            this.RequestProtocol.NetworkInterface.LastPreparedImageSize = success ? Image.Length : 0;

            this.RequestProtocol.CommandState = success ? PWCommandState.Success : PWCommandState.Error;

            return false; //done
        }

        public void PrepareNextPart()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Requires exactly one readable Stream, which becomes Image for PartCount and
        /// SendCurrentPart.
        /// </summary>
        public void SetExtraParameters(params object[] pvParameters)
        {
            if (pvParameters.Length != 1)
                throw new ArgumentException("Argument count invalid. One argument expected");
            if (!(pvParameters[0] is Stream))
                throw new ArgumentException("Argument type invalid. One argument of type Stream expected");
            this.Image = (Stream)pvParameters[0];

            if (!this.Image.CanRead)
                throw new ArgumentException("Provided image is unreadable");

        }

        #endregion

        #region IPWDataItem Members

        public ulong GetHandle()
        {
            return this.CommandHandle;
        }

        #endregion

        #region Versionable Members

        public PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(1, 0); }
        }

        #endregion

        /// <summary>
        /// Only HN_FLASH_ERASED moves the state to Sending; other ack codes leave it unchanged.
        /// </summary>
        private void AckReceived(IAckReply pvCommand)
        {
            if (pvCommand.Ack_Code == AckCode.HN_FLASH_ERASED)
                this.RequestProtocol.CommandState = PWCommandState.Sending;
        }

        #region XModem

        // Data blocks can be 128 bytes long
        const int PACKET_SIZE = 128;

        /// <summary>
        /// Resetting before the write makes the following ReadCommBlock wait for a signal raised
        /// after this write.
        /// </summary>
        private void WriteCommBlock(byte[] data)
        {
            //Reset the event
            this._dataEvent.Reset();
            //Send the data
            this.RequestProtocol.NetworkInterface.SendRawDataToPort(data);
        }

        /// <summary>
        /// Waits up to 9000 ms and returns an empty string on timeout, which callers treat as an
        /// invalid reply. The event is not reset here, so a second call without a write in between
        /// returns the same text at once.
        /// </summary>
        private String ReadCommBlock()
        {
            if (this._dataEvent.WaitOne(9000, false))
                return _LastData;
            else
                return string.Empty;
        }

        /// <summary>
        /// The text is stored before the event is set, so a woken reader sees it.
        /// </summary>
        private void NetworkInterface_OnRawDataReceived(object sender, RawDataReceivedEventArgs e)
        {
            this._LastData = e.Data;
            this._dataEvent.Set();
        }

        /// <summary>
        /// Builds a 132-byte block: SOH, block number, 255 minus the block number, 128 data bytes
        /// at 3..130, then an 8-bit sum of the data at 131. A short final block leaves its unused
        /// bytes zero, which adds nothing to the sum. rvLastBlock turns true once the stream is at
        /// its end, so an empty stream yields one all-zero block flagged as last.
        /// </summary>
        private byte[] getFileBlock(Stream pvStream, out bool rvLastBlock)
        {
            byte[] fileBlock;
            // Add three bytes for command block header and one for the checksum
            int blockSize = PACKET_SIZE + 4;
            fileBlock = new byte[blockSize];

            // Block head
            fileBlock[0] = (byte)CONTROLCHARS.SOH;
            // Block number
            fileBlock[1] = _PacketNr;
            // One's complement block number
            fileBlock[2] = (byte)(255 - _PacketNr);

            int noBytes = 0;
            byte checksum = 0;

            // Add data to the block
            for (; noBytes < PACKET_SIZE && pvStream.Position < pvStream.Length; noBytes++)
            {
                byte[] byData = new byte[1];
                pvStream.Read(byData, 0, 1);
                // The sum wraps modulo 256; for example 0x80 + 0x90 = 0x110 stores 0x10.
                checksum += byData[0];
                // Add 3 to the file data offset for the command block header
                fileBlock[noBytes + 3] = byData[0];
            }

            fileBlock[131] = checksum;

            // Next block number
            _PacketNr++;

            // Rollover from 254 to 1
            if (_PacketNr == 255)
                _PacketNr = 1;

            // Is this the end of the file?
            rvLastBlock = (pvStream.Position == pvStream.Length);

            this.PartIndex++;

            return fileBlock;
        }

        /// <summary>
        /// Returns true only when the final EOT is acknowledged; a null stream, a cancel or
        /// exhausted retries give false.
        /// </summary>
        public bool XModemSend(Stream pvStream)
        {
            if (pvStream == null)
                return false;

            int error = 0;

            bool fileError = false;
            bool fileSent = false;

            int retryCount = 0;

            int noBlocks = 1;

            char data = ASCII_NAK;

            pvStream.Position = 0;

            // Wait for NAK to initiate transfer
            for (retryCount = 0; retryCount < RETRIES; retryCount++)
            {
                String cReadData = ReadCommBlock();
                // Nothing is written while waiting for the opening NAK, so the event is reset
                // after each read to make the next read wait for new data.
                this._dataEvent.Reset();
                // A timeout or multi-character reply counts as CAN; if every attempt ends this
                // way, the transfer fails.
                if (cReadData.Length != 1)
                {
                    data = ASCII_CAN;
                    continue;
                }
                
                data = cReadData[0];

                // If the first char is not NAK or CAN, retry a maximum of 30
                // times.  If the first char is CAN the protocol is aborted
                // from the remote side.

                if (data == ASCII_NAK)
                    break;
                else 
                    if (data == ASCII_CAN)
                        break;
            }

            // Only an opening NAK starts the transfer; anything else skips the loop and returns
            // false.
            fileError = (data == ASCII_NAK) ? false : true;

            byte[] dataBlock;
            String readLine;
            
                        
            bool lastBlock;
            dataBlock = null;
            // The first block is built before the loop; since data is NAK here, the loop sends it
            // without building another.
            dataBlock = getFileBlock(pvStream, out lastBlock);

            while (!fileError)
            {
                // Send the data
                if (data == ASCII_ACK)
                {
                    // A new block is built only after an ACK; any other reply resends dataBlock
                    // unchanged.
                    dataBlock = getFileBlock(pvStream, out lastBlock);
                    noBlocks++;
                }
                this.RequestProtocol.CommandState = PWCommandState.Sending;
                this.WriteCommBlock(dataBlock);
                this.RequestProtocol.CommandState = PWCommandState.WaitingResponse;

                readLine = ReadCommBlock();
                // A timeout or multi-character reply is handled as NAK and counts toward the retry
                // limit.
                if (readLine.Length != 1)
                    data = ASCII_NAK;
                else
                    data = readLine[0];

                switch (data)
                {
                    case ASCII_ACK:
                        error = 0;
                        break;

                    // error resets on ACK, so on the 31st consecutive failure two CANs are sent
                    // and the loop ends.
                    case ASCII_NAK:
                        // The current block, including the last one, is resent
                        {
                            error++;
                            if (error > RETRIES)
                            {
                                data = ASCII_CAN;
                                byte[] data2 = new byte[] { (byte)data, (byte)data };
                                this.WriteCommBlock(data2);
                                fileError = true;
                            }
                        }
                        break;

                    // A second single CAN confirms the cancel and two CANs are sent back;
                    // otherwise data takes the newly read character and the loop continues.
                    case ASCII_CAN:
                        // Character Cancel from remote end

                        readLine = ReadCommBlock();
                        if (readLine.Length >= 1)
                            data = readLine[0];

                        if (readLine.Length == 1 && data == ASCII_CAN)
                        {
                            data = ASCII_CAN;
                            byte[] data2 = new byte[] { (byte)data, (byte)data };
                            this.WriteCommBlock(data2);
                            fileError = true;
                        }
                        break;

                    // Any other character counts toward the same limit as NAK.
                    default:
                        error++;
                        if (error > RETRIES)
                        {
                            data = ASCII_CAN;
                            byte[] data2 = new byte[] { (byte)data, (byte)data };
                            this.WriteCommBlock(data2);
                            fileError = true;
                        }
                        break;
                }

                // Send final EOT when all has been sent
                if (lastBlock && data == ASCII_ACK)
                {
                    // EOT is sent up to 31 times, with retryCount checked from 0 through 30, until
                    // an ACK arrives. An empty read leaves data at EOT, so a timeout leads to
                    // another EOT.
                    retryCount = 0;
                    do
                    {
                        data = ASCII_EOT;
                        byte[] data2 = new byte[] { (byte)data };
                        this.WriteCommBlock(data2);

                        // Last block, did it send correctly
                        readLine = ReadCommBlock();
                        if (readLine.Length >= 1)
                            data = readLine[0];
                    }
                    while (retryCount++ < RETRIES && data != ASCII_ACK);

                    if (data == ASCII_ACK)
                        fileSent = true;

                    // Set in both outcomes to leave the loop; only fileSent reports success.
                    fileError = true;
                }

            }

            return fileSent;
        }
        #endregion
    }
}
