/*
 * Sends an MSP firmware image as a chain of parts. Part 0 sends the init command "012D" with the
 * bootload version, program offset and length, vector offset and length, and device id. Each later
 * part sends "012E" with one 32-byte block, first the program blocks and then the vector blocks.
 * SetExtraParameters must run before the first send: it checks the five parameters, pads the
 * program data with 0xFF to a multiple of 32, builds one contiguous vector byte array from
 * address/value pairs, and resets PartIndex. Each part waits for an ack, and AckReceived turns it
 * into a command state.
 */
using System;
using System.Collections.Generic;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.DataTypes.MSPBootload;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;

namespace Valnelix.IO.Commands.V26
{
    internal class PWMSPSendImageRequestV2_6 : IMSPSendImageRequest
    {
        private string Data = string.Empty;

        private const string InitCommand = "012D";
        private const string DataCommand = "012E";


        public byte BootloadVersion { get; private set; }
        public MSPDevices DeviceId { get; private set; }
        public UInt16 ProgramOffset { get; private set; }
        public byte[] ProgamData { get; private set; }
        public UInt16 VectorOffset { get; private set; }
        public byte[] VectorData { get; private set; }

        #region ICommand
        public IRequestProtocol RequestProtocol { get; set; }
        public PWCommandResult CommandResult { get; set; }
        public string ErrorMessage { get; set; }
        #endregion

        #region IPWSendable

        #region IPWQueueable

        public bool ExecuteAlone { get { return false; } }
        private UInt16 m_ProgramBlocks;
        /// <summary>
        /// Program blocks plus vector blocks, rounded up. For example, 100 program bytes padded to
        /// 128 give 4 blocks, and 10 vector bytes give 1, so PartCount is 5 and indexes 0 (init) to
        /// 5 are sent. VectorData must be set by SetExtraParameters before this is read.
        /// </summary>
        public UInt16 PartCount { get { return (UInt16)(m_ProgramBlocks + Math.Ceiling(VectorData.Length / 32.0)); } }
        public UInt16 PartIndex { get; private set; }
        public UInt64 CommandHandle { get; set; }
        public int PostSendDelay { get { return RequestProtocol.Sender.Settings.ZeroDelay; } }
        public Type ReplyType { get { return null; } }

        public PWRequestPriority DefaultPriority
        {
            get { return PWRequestPriority.Normal; }
        }

        public PWCommandResultEventArgs GetNewResultEventArgs()
        {
            return new PWCommandResultEventArgs(RequestProtocol.Tag, PartIndex, PartCount,
                    RequestProtocol.Retries, RequestProtocol.CommandState, CommandResult, ErrorMessage);
        }

        #endregion



        public string GetStringToSend()
        {
            // Part 0 is the init frame and every later part is a data frame, each with a CRC16
            // over its own command code plus data.
            if (PartIndex == 0)
            {
                return RequestProtocol.HeaderString + InitCommand + Data + Utilities.CRC16.GetCRC16(InitCommand + Data) + "\r\n";
            }
            else
            {
                return RequestProtocol.HeaderString + DataCommand + Data + Utilities.CRC16.GetCRC16(DataCommand + Data) + "\r\n";
            }
        }

        public bool SendCurrentPart()
        {
            if (PartIndex == 0)
            {
                Data = RequestProtocol.BuildData(RequestProtocol.Sender.MacId, BootloadVersion,
                                                 ProgramOffset,
                                                 (UInt16)ProgamData.Length,
                                                 VectorOffset,
                                                 (UInt16)VectorData.Length,
                                                 DeviceId);

            }
            else if (PartIndex <= PartCount)
            {
                // Data part N carries block N-1. In the 4-program-block example, index 5 starts at
                // offset 128, falls past the program blocks, and is shifted back to offset 0 of
                // VectorData.
                int Offset = (PartIndex - 1) * 32;
                string DataStr = string.Empty;
                if (PartIndex - 1 < m_ProgramBlocks)
                {
                    // Program data is padded to a multiple of 32, so a full 32-byte read always
                    // fits.
                    DataStr = BitConverter.ToString(ProgamData, Offset, 32).Replace("-", "");
                }
                else
                {
                    Offset -= m_ProgramBlocks * 32;
                    // The last vector block can be short, here 10 bytes when VectorData holds 10.
                    DataStr = BitConverter.ToString(VectorData, Offset, Math.Min(32, VectorData.Length - Offset)).Replace("-", "");
                }
                // The block number goes first as four hex digits, and the payload is padded with
                // 'F' to 64 hex characters, so a short block is sent as 32 bytes filled with FF.
                DataStr = (PartIndex - 1).ToString("X4") + DataStr.PadRight(64, 'F');

                var dataPkg = new PWStringData(DataStr.Length);
                dataPkg.SetData(DataStr);

                Data = RequestProtocol.BuildData(RequestProtocol.Sender.MacId, dataPkg);
            }


            RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.StandardTimeout, true, new PWCommandFilterItem<IAckReply>(AckReceived));

            // True until the last data block, which is sent when PartIndex equals PartCount.
            return PartIndex < PartCount;
        }

        public void AckReceived(IAckReply pvCommand)
        {
            switch (pvCommand.Ack_Code)
            {
                // A default ack ends the command with Success, and HN_OK leaves the state
                // unchanged.
                case AckCode.HN_DEFAULT_ACK: RequestProtocol.CommandState = PWCommandState.Success;
                    break;
                case AckCode.HN_DEFAULT_NACK:
                    ErrorMessage = "Invalid ACK reply (HN_DEFAULT_NACK)";
                    RequestProtocol.CommandState = PWCommandState.Error;
                    break;
                case AckCode.HN_OK: break;
                default:
                    ErrorMessage = "Invalid ACK reply";
                    RequestProtocol.CommandState = PWCommandState.Error;
                    break;
            }
        }


        public void PrepareNextPart()
        {
            PartIndex++;
        }

        public void SetExtraParameters(params object[] pvParameters)
        {
            if (pvParameters.Length != 5)
            {
                // Exactly five values in fixed order: version, device, program offset, program
                // bytes, vector address/value list.
                throw new ArgumentException("Invalid argument count. Five arguments expected", "pvParameters");
            }

            if (!(pvParameters[0] is byte))
            {
                throw new ArgumentException("Invalid argument type. Argument [0] (BootloadVersion) should be of type byte", "pvParameters");
            }
            if (!(pvParameters[1] is MSPDevices))
            {
                throw new ArgumentException("Invalid argument type. Argument [1] (DeviceId) should be of type byte", "pvParameters");
            }
            if (!(pvParameters[2] is ushort))
            {
                throw new ArgumentException("Invalid argument type. Argument [2] (ProgramOffset) should be of type ushort", "pvParameters");
            }
            if (!(pvParameters[3] is byte[]))
            {
                throw new ArgumentException("Invalid argument type. Argument [3] (Data) should be of type byte Array", "pvParameters");
            }
            if (!(pvParameters[4] is List<KeyValuePair<UInt16, UInt16>>))
            {
                throw new ArgumentException("Invalid argument type. Argument [4] (Vector Array> should be of type List<KeyValuePair<ushort,ushort>>", "pvParameters");
            }



            BootloadVersion = (byte)pvParameters[0];
            DeviceId = (MSPDevices)pvParameters[1];
            ProgramOffset = (ushort)pvParameters[2];
            var programData = pvParameters[3] as byte[];
            // Bytes needed to reach the next multiple of 32; 100 bytes leave 4 over, so 28 are
            // added for 128.
            int missingBytes = programData.Length % 32;
            if (missingBytes > 0)
            {
                missingBytes = 32 - missingBytes;
            }

            ProgamData = new byte[programData.Length + missingBytes];
            programData.CopyTo(ProgamData, 0);
            for (int i = 0; i < missingBytes; i++)
            {
                ProgamData[programData.Length + i] = 0xFF;
            }
            m_ProgramBlocks = (UInt16)Math.Ceiling(ProgamData.Length / 32.0);
            // Starting again at 0 means a reused instance begins with the init frame.
            PartIndex = 0;

            // 0xFFFF is the starting value, so the first vector key is always at or below it.
            VectorOffset = 0xFFFF;

            List<byte> outlist = new List<byte>();
            foreach (var item in pvParameters[4] as List<KeyValuePair<UInt16, UInt16>>)
            {
                if (item.Key < VectorOffset)
                {
                    // A lower key prepends 0xFF bytes so earlier bytes keep their positions
                    // relative to the new offset. The first key K inserts 0xFFFF-K+1 bytes, so the
                    // list spans K to 0xFFFF.
                    int insertCount = VectorOffset - item.Key + (outlist.Count == 0 ? 1 : 0);
                    for (int i = 0; i < insertCount; i++)
                    {
                        outlist.Insert(0, 0xFF);
                    }
                    VectorOffset = item.Key;
                }
                // Values are stored high byte first. Given (0xFFFE,0x1234) then (0xFFFC,0xABCD),
                // the list becomes 12 34, then FF FF 12 34, and is finally written as AB CD 12 34
                // with offset 0xFFFC.
                outlist[item.Key - VectorOffset] = (byte)(item.Value >> 8);
                outlist[item.Key - VectorOffset + 1] = (byte)(item.Value);
            }

            VectorData = new byte[outlist.Count];
            outlist.CopyTo(VectorData);
        }

        public UInt64 GetHandle()
        {
            return CommandHandle;
        }
        #endregion

        #region IPWReceivable
        public PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(2, 6); }
        }
        #endregion

        public PWMSPSendImageRequestV2_6()
        {
            ProgamData = null;
        }
    }
}
