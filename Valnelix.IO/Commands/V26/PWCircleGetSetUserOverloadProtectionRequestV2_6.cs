/*
 * Reads or writes the user overload protection setting of the sender module. SetExtraParameters
 * must be called before SendCurrentPart. It fixes IsGet and, for a write, the notice and fire
 * thresholds. SendCurrentPart builds Data from the MAC id and the IsGet flag, adds the thresholds
 * around a reserved field for a write, and registers ack and reply handlers. A read expects a
 * PWCircleGetSetUserOverloadProtectionReplyV2_6 reply, while a write has no reply type and depends
 * on the ack handler.
 */
using System;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Queue;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.Utilities;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO;
using Valnelix.IO.Commands.Interfaces;

namespace Valnelix.IO.Commands.V26
{
    internal class PWCircleGetSetUserOverloadProtectionRequestV2_6 : ICircleGetSetUserOverloadProtectionRequest
    {
        private ushort _partCount = 1;
        private string Command = "013A";
        private string Data = string.Empty;        

        #region Reply handlers
        /// <summary>
        /// A null reply still sets Success, and CommandResult keeps whatever value it already had.
        /// </summary>
        public void ResponseReceived(ICircleGetSetUserOverloadProtectionReply pvCommand)
        {
            if (pvCommand != null)
            {
                this.CommandResult = pvCommand.CircleGetSetUserOverloadProtectionResult;
            }
            this.RequestProtocol.CommandState = PWCommandState.Success;
        }

        public void AckReceived(IAckReply pvCommand)
        {
            // HN_DEFAULT_ACK sets Success and HN_DEFAULT_NACK sets an error that names the code.
            // HN_OK leaves the state unchanged, so a read can still wait for its reply. Every
            // other code is an error.
            switch (pvCommand.Ack_Code)
            {
                case AckCode.HN_DEFAULT_ACK: { this.RequestProtocol.CommandState = PWCommandState.Success; break; }
                case AckCode.HN_DEFAULT_NACK:
                    {
                        this.ErrorMessage = "Invalid ACK reply (HN_DEFAULT_NACK)";
                        this.RequestProtocol.CommandState = PWCommandState.Error;
                        break;
                    }
                case AckCode.HN_OK: { break; }
                default:
                    {
                        this.ErrorMessage = "Invalid ACK reply";
                        this.RequestProtocol.CommandState = PWCommandState.Error;
                        break;
                    }
            }
        }
        #endregion

        #region ICircleGetSetUserOverloadProtectionRequest Members

        public IRequestProtocol RequestProtocol { get; set; }
        public PWCommandResult CommandResult { get; set; }
        public string ErrorMessage { get; set; }
        public bool ExecuteAlone
        {
            // Returns false, unlike the ESW validation request, which returns true.
            get { return false; }
        }

        public ushort PartCount
        {
            get { return _partCount; }
        }

        public ushort PartIndex { get; private set; }
        public ulong CommandHandle { get; set; }

        public int PostSendDelay
        {
            get { return this.RequestProtocol.Sender.Settings.ZeroDelay; }
        }

        public Type ReplyType
        {
            get
            {
                // For a write this returns null, so no typed reply is expected and the ack handler
                // settles the command.
                if (this.IsGet)
                {
                    return typeof(PWCircleGetSetUserOverloadProtectionReplyV2_6);
                }
                return null;
            }
        }

        public PWRequestPriority DefaultPriority
        {
            get { return PWRequestPriority.Normal; }
        }

        public PWCommandResultEventArgs GetNewResultEventArgs()
        {
            return new PWCommandResultEventArgs(this.RequestProtocol.Tag, this.PartIndex, this.PartCount,
                this.RequestProtocol.Retries, this.RequestProtocol.CommandState, this.CommandResult, this.ErrorMessage);
        }

        public string GetStringToSend()
        {
            // The frame is the header, command code and data, then a CRC over command and data
            // only, then CRLF.
            return this.RequestProtocol.HeaderString + this.Command + this.Data +
                CRC16.GetCRC16(this.Command + this.Data) + "\r\n";
        }

        public bool SendCurrentPart()
        {
            if (IsGet)
            {
                // A read sends only the MAC id and the flag.
                this.Data = this.RequestProtocol.BuildData(this.RequestProtocol.Sender.MacId, this.IsGet);
                this.RequestProtocol.SendCommandToPort(this.RequestProtocol.Sender.Settings.StandardTimeout,
                                                true,
                                                new PWCommandFilterItem<IAckReply>(this.AckReceived),
                                                new PWCommandFilterItem<ICircleGetSetUserOverloadProtectionReply>(this.ResponseReceived));

            }
            else
            {
                // Fields go to BuildData in this order: the ushort notice threshold, a 4-character
                // reserved field holding "FFFF", then the uint fire threshold.
                uint fireThreshold = this.FireThreshold;
                ushort noticeThreshold = this.NoticeThreshold;
                PWStringData reserverd = new PWStringData(4);
                reserverd.SetData("FFFF");
                this.Data = this.RequestProtocol.BuildData(this.RequestProtocol.Sender.MacId, this.IsGet,
                                                           noticeThreshold, reserverd, fireThreshold);
                this.RequestProtocol.SendCommandToPort(this.RequestProtocol.Sender.Settings.StandardTimeout,
                                                true,
                                                new PWCommandFilterItem<IAckReply>(this.AckReceived),
                                                new PWCommandFilterItem<ICircleGetSetUserOverloadProtectionReply>(this.ResponseReceived));
            }

            // Always returns false. PartCount stays 1 and PrepareNextPart throws.
            return false;
        }

        public bool IsGet { get; private set; }

        public ushort NoticeThreshold { get; private set; }

        public uint FireThreshold { get; private set; }

        public void PrepareNextPart()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The first element must be a bool; true needs exactly one element and false exactly
        /// three. In the false case [1] must be a boxed ushort and [2] a boxed uint, because
        /// unboxing to any other type throws; a boxed int 100, for example, fails. For example,
        /// (false, (ushort)100, 2000u) sets notice 100, fire 2000 and IsGet false. An empty array
        /// throws when element 0 is read.
        /// </summary>
        public void SetExtraParameters(params Object[] pvParameters)
        {
            if (!(pvParameters[0] is bool))
            {
                throw new ArgumentException("First parameter must be boolean", "pvParameters");
            }

            if ((bool)pvParameters[0])
            {
                if (pvParameters.Length != 1)
                {
                    throw new ArgumentException("Only one parameter allowed if TRUE (GET)", "pvParameters");
                }
            }
            else
            {
                if (pvParameters.Length != 3)
                {
                    throw new ArgumentException("Only three parameter allowed if first FALSE (SET)", "pvParameters");
                }

                NoticeThreshold = (ushort)pvParameters[1];
                FireThreshold = (uint)pvParameters[2];
            }

            // IsGet is assigned only after every length check has passed.
            IsGet = (bool)pvParameters[0];            
        }

        #endregion

        #region IPWQueueable Members

        public ulong GetHandle()
        {
            return CommandHandle;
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
