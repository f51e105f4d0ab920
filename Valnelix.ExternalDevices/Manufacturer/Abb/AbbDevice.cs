/*
 * Drives an ABB meter over M-Bus on a TCP socket. The Request methods build short or control
 * CommunicationFrames and send them through SendFrame, and each reply that arrives with its
 * request goes to ParseReceivedData. That method keeps the exchange going by itself: an
 * acknowledgement triggers a ReqUserData2A read, and a data reply that announces a next frame
 * triggers the other of ReqUserData2A and ReqUserData2B. Each decoded record with a value is
 * raised through ResponseParsed. ConnectTcp must succeed first, or every send returns false.
 */
using System;
using System.Drawing;
using Valnelix.IO.Ports;
using Valnelix.ExternalDevices.Generic.Ethernet;
using Valnelix.ExternalDevices.Protocols.MeterBus;
using Valnelix.Utils;
using Valnelix.Utils.Conversions;


namespace Valnelix.ExternalDevices.Manufacturer.Abb
{
    /// <summary>
    /// ABB meter that is read with M-Bus frames over an Ethernet socket
    /// </summary>
    public class AbbDevice : EthernetModule
    {
        public AbbDevice(string guid)
            : base(guid)
        { }

        #region Sending & Parsing of requests and responses

        /// <summary>
        /// Throws InvalidFrameException for a null frame or for fewer than five bytes, the size of
        /// an M-Bus short frame; otherwise it returns SendRawData's result, passing this device as
        /// the tag.
        /// </summary>
        public bool SendFrame(CommunicationFrame requestFrame)
        {
            if (requestFrame == null)
            {
                throw new InvalidFrameException("Request is empty!");
            }
            byte[] data = requestFrame.GetByteArray();
            if (data == null || data.Length < 5)
            {
                throw new InvalidFrameException("Request is too short!");
            }
            return base.SendRawData(this, data);

        }

        /// <summary>
        /// A single-character reply to this request counts as successful initialisation and, unlike
        /// other acknowledgements, starts no data read.
        /// </summary>
        public bool RequestInitialize(MeterAddress address)
        {
            CommunicationFrame requestFrame = new CommunicationFrame();
            requestFrame.Type = CommunicationFrameType.Short;
            requestFrame.ControlFunction = ControlFunction.SendInitialize;
            requestFrame.Address = address;
            return SendFrame(requestFrame);
        }

        /// <summary>
        /// The caller picks the variant; ParseReceivedData alternates ReqUserData2A and
        /// ReqUserData2B for follow-up frames.
        /// </summary>
        public bool RequestMeterData(MeterAddress address, ControlFunction cf)
        {
            CommunicationFrame requestFrame = new CommunicationFrame();
            requestFrame.Type = CommunicationFrameType.Short;
            requestFrame.ControlFunction = cf;
            requestFrame.Address = address;
            return SendFrame(requestFrame);
        }

        /// <summary>
        /// Sends a control frame with a fixed four-byte user-data payload; RequestCurrentHarmonics
        /// works the same way with a different payload.
        /// </summary>
        public bool RequestPowerFailCounterReset(MeterAddress address)
        {
            CommunicationFrame requestFrame = new CommunicationFrame();
            requestFrame.Type = CommunicationFrameType.Control;
            requestFrame.ControlFunction = ControlFunction.SendUserDataA;
            requestFrame.Address = address;
            requestFrame.CommandInfo = ControlInformation.DataSend;
            requestFrame.UserData = new byte[] { 0x00, 0xff, 0x98, 0x07 };
            return SendFrame(requestFrame);
        }

        public bool RequestCurrentHarmonics(MeterAddress address)
        {
            CommunicationFrame requestFrame = new CommunicationFrame();
            requestFrame.Type = CommunicationFrameType.Control;
            requestFrame.ControlFunction = ControlFunction.SendUserDataA;
            requestFrame.Address = address;
            requestFrame.CommandInfo = ControlInformation.DataSend;
            requestFrame.UserData = new byte[] { 0x00, 0xff, 0xf9, 0x1b };
            return SendFrame(requestFrame);
        }

        public bool RequestEventLog(MeterAddress address, DateTime dt)
        {
            CommunicationFrame requestFrame = new CommunicationFrame();
            requestFrame.Type = CommunicationFrameType.Control;
            requestFrame.ControlFunction = ControlFunction.SendUserDataA;
            requestFrame.Address = address;
            requestFrame.CommandInfo = ControlInformation.DataSend;
            // The time is formatted seconds first as a 12-character string, and the first six
            // bytes of its conversion overwrite positions 9 to 14 of the template; a conversion
            // shorter than six bytes throws IndexOutOfRangeException.
            byte[] data = Conversion.StringToByteArray(dt.ToString("ssmmHHddMMyy"));
            byte[] userData = new byte[] { 0xce, 0xc0, 0x80, 0x80, 0x00, 0xed, 0xff, 0xf9, 0x1a, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            userData[9] = data[0];
            userData[10] = data[1];
            userData[11] = data[2];
            userData[12] = data[3];
            userData[13] = data[4];
            userData[14] = data[5];
            requestFrame.UserData = userData;
            return SendFrame(requestFrame);
        }

        public bool RequestLoadProfileData(MeterAddress address, DateTime dt, RequestData rd)
        {
            CommunicationFrame requestFrame = new CommunicationFrame();
            requestFrame.Type = CommunicationFrameType.Control;
            requestFrame.ControlFunction = ControlFunction.SendUserDataA;
            requestFrame.Address = address;
            requestFrame.CommandInfo = ControlInformation.DataSend;
            // rd goes into position 4 as one byte, and the first two bytes from GetDataTypeG go
            // into positions 5 and 6, so GetDataTypeG must return at least two bytes.
            byte[] data = MeterBusUtils.GetDataTypeG(dt);
            byte[] userData = new byte[] { 0x02, 0xec, 0xff, 0xf9, 0x00, 0x00, 0x00, };
            userData[4] = (byte)rd;
            userData[5] = data[0];
            userData[6] = data[1];
            requestFrame.UserData = userData;
            return SendFrame(requestFrame);
        }


        /// <summary>
        /// Both the request and the response bytes are parsed so that the reply can be matched to
        /// what was asked; null input, or either parse returning null, gives false. The branch
        /// order matters: a single-character reply is first checked against an initialise request,
        /// and any other single-character reply counts as an acknowledgement.
        /// </summary>
        public bool ParseReceivedData(byte[] responseData, byte[] requestData)
        {
            if(responseData == null || requestData == null)
            {
                return false;
            }

            CommunicationFrame request = MeterBusUtils.ParseFrame(requestData);
            CommunicationFrame response = MeterBusUtils.ParseFrame(responseData);
            if (request == null || response == null)
            {
                return false;
            }

            LogText("Request frame function: " + response.ControlFunction.ToString(), Color.Black);
            LogText("Response frame type: " + response.Type.ToString(), Color.Black);
            if (request.ControlFunction == ControlFunction.SendInitialize && response.Type == CommunicationFrameType.SingleCharacter)
            {
                LogText("Initilaized successfully!", Color.DarkGreen);

                return true;
            }
            else if (response.Type == CommunicationFrameType.SingleCharacter)
            {
                LogText("Acknoledgement received!", Color.DarkGreen);
                // An acknowledgement to anything but initialise is followed by a read of the meter
                // data.
                RequestMeterData(request.Address, ControlFunction.ReqUserData2A);

                return true;

            }
            else if (request.ControlFunction == ControlFunction.ReqUserData2A ||request.ControlFunction == ControlFunction.ReqUserData2B)
            {
                if (response.Type == CommunicationFrameType.Control)
                {
                    LogText("Data received!", Color.DarkGreen);
                    DataFrame data = MeterBusUtils.ParseUserData(response.UserData);
                    if (data == null || data.Records == null)
                    {
                        // Unparsable user data makes it send the same request again and report
                        // false.
                        RequestMeterData(request.Address, request.ControlFunction);
                        return false;
                    }

                    foreach (DataRecord record in data.Records)
                    {
                        // A fresh response is filled by AbbUtil through ref for each record;
                        // records left with a null Value are logged but not raised.
                        ExternalDeviceResponse deviceResponse = new ExternalDeviceResponse();
                        LogText("\r\n" + AbbUtil.ParseResponseRecord(record, ref deviceResponse), Color.Blue);
                        LogText(Conversion.ByteArrayToString(record.RawData), Color.Blue);

                        if (deviceResponse.Value != null)
                        {
                            HandleExternalDeviceResponseParsedEvent(this, new ExternalDeviceResponseParsedEventArgs(deviceResponse));
                        }
                    }

                    // Worked case: a reply to ReqUserData2A with HasNextFrame set sends
                    // ReqUserData2B. If that reply also has HasNextFrame set, ReqUserData2A is
                    // sent again, and the chain ends at a reply without a next frame.
                    if (data.HasNextFrame && request.ControlFunction == ControlFunction.ReqUserData2A)
                    {
                        RequestMeterData(request.Address, ControlFunction.ReqUserData2B);
                    }
                    else if (data.HasNextFrame && request.ControlFunction == ControlFunction.ReqUserData2B)
                    {
                        RequestMeterData(request.Address, ControlFunction.ReqUserData2A);
                    }

                    return true;
                }
            }
            // Reached when the reply is neither single-character nor a control reply to a data
            // request.
            return false;

        }
        #endregion

        #region Socket event handling

        protected override void OnDataReceived(object sender, EthernetDataReceivedEventArgs e)
        {
            base.OnDataReceived(sender, e);
            // Both sides of the exchange are needed to parse; the boolean result is discarded.
            if (e.ResponseData == null || e.RequestData == null)
            {
                return;
            }
            ParseReceivedData(e.ResponseData, e.RequestData);


        }
        #endregion


    }
}
