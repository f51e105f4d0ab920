/*
 * Holds one received frame: the command interface it was matched to, its data and CRC, and later
 * the command object built from it. FillSentAndReceived links the frame to the sent command and
 * creates the matching IReceivableCommand through reflection, passing the network interface and
 * this frame. That command then parses the frame, as PWPowerMeterLogDataReplyV1_0 does in
 * ParseData. ChecksumOk can only succeed after that step and after NetworkHandle is set, since
 * both feed the CRC.
 */
using System;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Utilities;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Commands.Interfaces;
using Valnelix.IO.Commands.V20;
using Valnelix.IO.Commands.V10;
using Valnelix.IO.Commands.V24;
using Valnelix.IO.Commands.V25;
using Valnelix.IO.Commands.V26;


namespace Valnelix.IO.Protocols.Base.ReceivedProto
{
    internal class ReceivedProtoV2_0 : ProtoV2_0, IReceivedProtocol
    {
        #region Properties

        public Type CommandInterface { get; private set; }

        public string Command { get; set; }

        public IReceivableCommand ReceivedCommand { get; set; }

        public ISendableCommand SentCommand { get; set; }

        public bool ChecksumOk 
        {
            get
            {
                if (this.ReceivedCommand != null && this.NetworkHandle != null)
                {
                    // The CRC covers the command number, the network handle as hex, and the data,
                    // in that order. A missing command or handle makes the check return false
                    // instead of throwing.
                    string calcReceivedProtocol = this.ReceivedCommand.CommandNumber + PWHexEncoding.UInt16ToHexString(this.NetworkHandle.Value) + this.Data;
                    string crcCalc = CRC16.GetCRC16(calcReceivedProtocol);
                    return this.Crc == crcCalc;
                }
                return false;
            }
        }

        public PWNetworkInterface NetworkInterface { get; private set; }

        public ulong ReceivedMac { get; set; }

        public UInt16? NetworkHandle { get; set; }

        public String Data { get; set; }

        public String Crc { get; private set; }

        #endregion

        #region Methods

        public void FillSentAndReceived(Type pvReceivedCommand, ISendableCommand owner)
        {
            // The sent command is stored before branching. The ack branch and the final fallback
            // dereference it, so owner must not be null for those replies.
            this.SentCommand = owner;
            Type ReceivedType;
            // Acks are resolved through ProtocolDefinition by the sender's module info, or by
            // version 1.0 while that info is unknown, together with this frame's Command string.
            if (pvReceivedCommand == typeof(IAckReply))
            {

                if (this.SentCommand.RequestProtocol.Sender.ModuleInfo == null)
                {
                    ReceivedType = ProtocolDefinition.Instance.GetCommandImplementation(pvReceivedCommand, new PWSimpleVersion(1, 0), this.Command);
                }
                else
                {
                    ReceivedType = ProtocolDefinition.Instance.GetCommandImplementation(pvReceivedCommand, this.SentCommand.RequestProtocol.Sender.ModuleInfo, this.Command);
                }
                // Activator.CreateInstance with arguments binds only public constructors. Each
                // reply class therefore needs a public constructor taking the network interface
                // and an IReceivedProtocol, or MissingMethodException is thrown.
                this.ReceivedCommand = (IReceivableCommand)Activator.CreateInstance(ReceivedType, this.NetworkInterface, this);
            }
            else if (pvReceivedCommand == typeof(IBroadcastGroupSwitchReply))
            {
                // no moduleinfo check.
                ReceivedType = typeof(PWBroadcastGroupSwitchReplyV1_0);
                this.ReceivedCommand = (IReceivableCommand)Activator.CreateInstance(ReceivedType, this.NetworkInterface, this);
            }
            else if (pvReceivedCommand == typeof(IJoinPermissionRequest))
            {
                // Join requests are looked up with version 1.0 and no command string, regardless
                // of any module info.
                ReceivedType = ProtocolDefinition.Instance.GetCommandImplementation(pvReceivedCommand, new PWSimpleVersion(1, 0), null);
                this.ReceivedCommand = (IReceivableCommand)Activator.CreateInstance(ReceivedType, this.NetworkInterface, this);
            }
            else if (pvReceivedCommand == typeof(IESWSendReply))
            {
                // This and the following interfaces map to fixed reply classes without any version
                // lookup.
                ReceivedType = typeof(PWEswImageSendReplyV1_0);
                this.ReceivedCommand = (IReceivableCommand)Activator.CreateInstance(ReceivedType, this.NetworkInterface, this);
            }
            else if (pvReceivedCommand == typeof(IAnnounceAwakeRequest))
            {
                ReceivedType = typeof(PWAnnounceAwakeRequestV1_0);
                this.ReceivedCommand = (IReceivableCommand)Activator.CreateInstance(ReceivedType, this.NetworkInterface, this);
            }
            else if (pvReceivedCommand == typeof(IModuleJoinedRequest))
            {
                ReceivedType = typeof(PWModuleJoinedNetworkRequestV2_4);
                this.ReceivedCommand = (IReceivableCommand)Activator.CreateInstance(ReceivedType, this.NetworkInterface, this);
            }

            else if (pvReceivedCommand == typeof(ISenseReportRequest))
            {
                ReceivedType = typeof(PWSenseReportRequestV2_5);
                this.ReceivedCommand = (IReceivableCommand)Activator.CreateInstance(ReceivedType, this.NetworkInterface, this);
            }

            else if (pvReceivedCommand == typeof(IEnOceanTeachReportIdRequest))
            {
                ReceivedType = typeof(PWEnOceanTeachReportIdRequestV2_6);
                this.ReceivedCommand = (IReceivableCommand)Activator.CreateInstance(ReceivedType, this.NetworkInterface, this);
            }
            else if (pvReceivedCommand == typeof(IEnOceanReceiveRawDataRequest))
            {
                ReceivedType = typeof(PWEnOceanReceiveRawDataRequestV2_6);
                this.ReceivedCommand = (IReceivableCommand)Activator.CreateInstance(ReceivedType, this.NetworkInterface, this);
            }
            else if (pvReceivedCommand == typeof(ICelsiusReportRequest))
            {
                ReceivedType = typeof(PWCelsiusReportV2_6);
                this.ReceivedCommand = (IReceivableCommand)Activator.CreateInstance(ReceivedType, this.NetworkInterface, this);
            }
            else if (pvReceivedCommand == typeof(IMSPStatusInformationReport))
            {
                ReceivedType = typeof(PWMSPStatusInformationReportV2_6);
                this.ReceivedCommand = (IReceivableCommand)Activator.CreateInstance(ReceivedType, this.NetworkInterface, this);
            }
            else if (pvReceivedCommand == typeof(IRoutedCommandReport))
            {
                ReceivedType = typeof(PWRouteCommandReportV2_6);
                this.ReceivedCommand = (IReceivableCommand)Activator.CreateInstance(ReceivedType, this.NetworkInterface, this);
            }

            else if (pvReceivedCommand == typeof(IStarStackStatusReport))
            {
                ReceivedType = typeof(PWStarStackStatusReportV2_6);
                this.ReceivedCommand = (IReceivableCommand)Activator.CreateInstance(ReceivedType, this.NetworkInterface, this);
            }
            else if(this.SentCommand.ReplyType != null && TypeChecking.ClassImplementsInterface(this.SentCommand.ReplyType, pvReceivedCommand))
            {
                // Fallback for all other interfaces: the sent command's ReplyType is used only if
                // it implements the received interface. The fixed branches are checked first, so
                // ReplyType never overrides them. If nothing matches, ReceivedCommand keeps its
                // previous value.
                ReceivedType = this.SentCommand.ReplyType;
                this.ReceivedCommand = (IReceivableCommand)Activator.CreateInstance(ReceivedType, this.NetworkInterface, this);
            }
        }

        /// <summary>
        /// Stores only the matched interface, data and CRC. Command, NetworkHandle, ReceivedMac and
        /// the command objects are filled in later through their setters or FillSentAndReceived.
        /// </summary>
        public ReceivedProtoV2_0(PWNetworkInterface pvNetworkInterface, Type pvCommandInterface, String pvData, String pvCrc)
        {
            this.CommandInterface = pvCommandInterface;
            this.NetworkInterface = pvNetworkInterface;
            this.Crc = pvCrc;
            this.Data = pvData;
        }

        /// <summary>
        /// Declared with new rather than override, so only calls through a ReceivedProtoV2_0
        /// reference reach it. Calls through object or the interface use the inherited ToString. It
        /// appends the received command's description when one exists.
        /// </summary>
        public new String ToString()
        {
            String s = PWToStringObject.TypeToString(this);
            if (this.ReceivedCommand != null) s += PWToStringObject.TypeToString(this.ReceivedCommand);

            return s;
        }

        #endregion
    }
}
