/*
 * Builds and sends the reset request, command 0009. A caller first passes a timeout byte through
 * SetExtraParameters. SendCurrentPart then packs the sender's MAC id, its module type and that
 * timeout into Data, and hands the command to the request protocol with the reset timeout from the
 * sender's settings and no reply filter. GetStringToSend frames the header, command code, data and
 * CRC16. ReplyType is null and no callback here sets CommandState.
 */
namespace Valnelix.IO.Commands.V10
{
    using System;
    using Valnelix.IO.Commands.Interfaces;
    using Valnelix.IO.Commands.Interfaces.Sendable;
    using Valnelix.IO.DataTypes;
    using Valnelix.IO.Network;
    using Valnelix.IO.Protocols.Interfaces;
    using Valnelix.IO.Queue;
    using Valnelix.IO.Results;
    using Valnelix.IO.Utilities;

    internal partial class PWResetRequestV1_0 : IResetRequest
    {
        public PWResetRequestV1_0()
        {
        }

        #region Properties
        public IRequestProtocol RequestProtocol { get; set; }
        public PWCommandResult CommandResult { get; set; }
        public string ErrorMessage { get; set; }
        public bool ExecuteAlone { get { return false; } }
        public ushort PartCount { get { return _partCount; } }
        public ushort PartIndex { get; private set; }
        public ulong CommandHandle { get; set; }
        /// <summary>
        /// Read from the sender's settings on every access, so RequestProtocol and its Sender must
        /// already be set.
        /// </summary>
        public int PostSendDelay { get { return RequestProtocol.Sender.Settings.SendResetRequestDelay; } }
        public Type ReplyType { get { return null; } }
        ///////////////
        // Fields    //
        ///////////////
        protected ushort _partCount = 1;

        protected string Data = string.Empty;
        protected string Command = "0009";

        #endregion

        //////////////
        // Methods  //
        //////////////
        #region Methods
        #region ISendableCommand Members

        #endregion
        #region ICommand

        #endregion
        #region IPWQueueable members
        public PWRequestPriority DefaultPriority
        {
            get { return PWRequestPriority.Normal; }
        }
        #endregion

        public byte TimeOut { get; private set; }

        public PWCommandResultEventArgs GetNewResultEventArgs()
        {
            return new PWCommandResultEventArgs(RequestProtocol.Tag, PartIndex, PartCount,
                RequestProtocol.Retries, RequestProtocol.CommandState, CommandResult, ErrorMessage);
        }

        public string GetStringToSend()
        {
            // The CRC16 covers only the command code and data, not the header. The frame ends with
            // carriage return and line feed.
            return RequestProtocol.HeaderString + Command + Data + CRC16.GetCRC16(Command + Data) + "\r\n";
        }

        public virtual bool SendCurrentPart()
        {
            // Data is filled only here, so a frame assembled before this call carries an empty
            // payload. The module type is narrowed to a byte for the payload.
            Data = RequestProtocol.BuildData(RequestProtocol.Sender.MacId, (byte) RequestProtocol.Sender.ModuleType, TimeOut);
            RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.SendResetRequestTimeout, true);
            return false;
        }

        public void SetExtraParameters(params object[] pvParameters)
        {
            // Exactly one boxed byte of at least 1 is accepted. A boxed int such as 5 fails the
            // byte test even though its value would fit.
            if (pvParameters.Length != 1)
            {
                throw new ArgumentException("Invalid argument count");
            }
            if (!(pvParameters[0] is byte))
            {
                throw new ArgumentException("Invalid argument type(s)");
            }
            TimeOut = (byte)pvParameters[0];
            if (TimeOut < 1)
            {
                throw new ArgumentException("Timeout value to small");
            }
        }

        public ulong GetHandle()
        {
            return CommandHandle;
        }

        public virtual PWSimpleVersion Version { get { return new PWSimpleVersion(1, 0); } }
        #endregion
    }
}
