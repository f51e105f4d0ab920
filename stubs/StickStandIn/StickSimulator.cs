// Stand-in for the USB stick and the plugs of its network, reachable as a serial port (a
// pseudo-terminal). It answers the frames the Valnelix.IO library sends, per the library's
// protocol definition: stack status, module info, node table (populate), calibration, power
// information, log data, log intervals, relay, clock and real time clock, ping, reset, feature set,
// group table clearing, time broadcast interval, schedules (load, send, activate, fill), joining (allow,
// join requests and permission, module joined), the public network search and ownership, and
// firmware images (upload to the stick, hand-on to a plug, validation, activation). Every reply is computed
// from the simulated modules' state. It replaces the real stick and plugs, which these machines
// lack.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace StickStandIn
{
    public class StickSimulator : IDisposable
    {
        /// <summary>
        /// Frame start; a frame is header, command, [handle,] data, CRC (all hex text), CR LF.
        /// </summary>
        private const string Header = "\x05\x05\x03\x03";

        // Requests (numbers of the library's command classes).
        private const string ResetRequest = "0009";
        private const string StackStatusRequest = "000A";
        private const string PingRequest = "000D";
        private const string PowerInfoRequest = "0012";
        private const string SetClockRequest = "0016";
        private const string RelayRequest = "0017";
        private const string PopulateRequest = "0018";
        private const string ModuleInfoRequest = "0023";
        private const string CalibrationRequest = "0026";
        private const string SetRtcRequest = "0028";
        private const string GetRtcRequest = "0029";
        private const string GetClockRequest = "003E";
        private const string ReadFlashRequest = "0048";
        private const string FeatureSetRequest = "005F";
        private const string TimeBroadcastRequest = "004A";
        private const string PublicNetworksRequest = "0001";
        private const string ImageRequest = "000B";
        private const string ImageValidationRequest = "000C";
        private const string ImageActivateRequest = "000F";
        private const string OwnershipRequest = "0004";
        private const string JoinPermission = "0007";
        private const string AllowJoiningRequest = "0008";
        private const string LoadScheduleRequest = "003B";
        private const string SendScheduleRequest = "003C";
        private const string ActivateScheduleRequest = "0040";
        private const string FillScheduleRequest = "0059";
        private const string ClearGroupsRequest = "0058";
        private const string LogIntervalsRequest = "0057";

        // Replies (numbers given to the reply classes in the library's protocol definition).
        private const string AckReply = "0000";
        private const string StackStatusReply = "0010";
        private const string PingReply = "0013";
        private const string PowerInfoReply = "0015";
        private const string PopulateReply = "001A";
        private const string ModuleInfoReply = "0024";
        private const string CalibrationReply = "0027";
        private const string GetRtcReply = "002A";
        private const string GetClockReply = "003F";
        private const string ReadFlashReply = "0049";
        private const string FeatureSetReply = "0060";
        private const string SendScheduleReply = "003C";
        private const string PublicNetworkReply = "0002";
        private const string ImageValidationReply = "0011";
        private const string OwnershipReply = "0005";
        private const string JoinRequest = "000E";
        private const string ModuleJoined = "001B";

        // Acknowledge codes.
        private const string AckResetDone = "00F2";
        private const string AckSent = "00C1";
        private const string AckInvalid = "00C2";
        private const string AckClockSet = "00D7";
        private const string AckRelayOn = "00D8";
        private const string AckRelayOff = "00DE";
        private const string AckRtcSet = "00DF";
        private const string AckUndeliverable = "00E1";
        private const string AckTimeBroadcast = "00F1";
        private const string AckJoiningAllowed = "00D9";
        private const string AckJoiningClosed = "00DD";
        private const string AckNetworksComplete = "00CE";
        private const string AckBootloadDone = "00C9";
        private const string AckFlashErased = "00CF";
        private const string AckRemoteFlashErased = "00D0";
        private const string AckScheduleOn = "00E4";
        private const string AckScheduleOff = "00E5";
        private const string AckScheduleFilled = "00FA";
        private const string AckGroupsCleared = "00F9";
        private const string AckImageActivated = "00E8";
        private const string AckLogIntervalsSet = "00F8";

        private const string EmptySlot = "FFFFFFFFFFFFFFFF";

        private static readonly Regex FrameRegex = new Regex("\x05\x05\x03\x03(?<Command>[0-9A-F]{4})(?<Data>[0-9A-F]*)(?<Crc>[0-9A-F]{4})\r\n");

        private readonly List<SimulatedModule> _modules = new List<SimulatedModule>();
        private readonly ushort[] _scheduleBuffer = new ushort[SimulatedModule.ScheduleSlots];
        private readonly StringBuilder _buffer = new StringBuilder();
        private PseudoTerminal _terminal;
        private Thread _reader;
        private volatile bool _running;
        private int _sequence;
        private volatile bool _joinAllowed;
        private ImageReceiver _upload;
        private DateTime _lastNak;
        private DateTime _lastJoinRequest;

        /// <summary>
        /// A stick with a network coordinator and the given number of plugs.
        /// </summary>
        public StickSimulator(int pvPlugs)
        {
            DateTime firmware = new DateTime(2011, 5, 12, 9, 30, 0, DateTimeKind.Utc);
            Stick = new SimulatedModule(0x00A1B2C300000001, SimulatedModule.TypeStick, 0, false, new DateTime(2011, 6, 1, 14, 0, 0, DateTimeKind.Utc), "900000000001");
            Coordinator = new SimulatedModule(0x00A1B2C300000010, SimulatedModule.TypeCoordinator, 25, true, firmware, "070140000002");
            _modules.Add(Stick);
            _modules.Add(Coordinator);
            for (int i = 0; i < pvPlugs; i++)
            {
                SimulatedModule plug = new SimulatedModule(0x00A1B2C300000011 + (ulong)i, SimulatedModule.TypePlug, 60 + 45 * i, i % 3 != 2, firmware, "070085000003");
                plug.GainA = 0.98f + 0.01f * i;
                plug.SignalStrength = (byte)(72 - 4 * i);
                _modules.Add(plug);
            }
            PanId = 0x3A21;
            Channel = 15;
            StackUp = true;
        }

        public SimulatedModule Stick { get; private set; }

        public SimulatedModule Coordinator { get; private set; }

        public IList<SimulatedModule> Modules { get { return _modules.AsReadOnly(); } }

        public ushort PanId { get; private set; }

        public byte Channel { get; private set; }

        public bool StackUp { get; set; }

        /// <summary>
        /// The port name to open: the pseudo-terminal's slave device.
        /// </summary>
        public string PortName { get { return _terminal == null ? null : _terminal.SlavePath; } }

        /// <summary>
        /// Receives a line for each frame in and out when set.
        /// </summary>
        public Action<string> Log { get; set; }

        public SimulatedModule Find(ulong pvMac)
        {
            foreach (SimulatedModule module in _modules)
            {
                if (module.Mac == pvMac) return module;
            }
            return null;
        }

        public void Start()
        {
            _terminal = new PseudoTerminal();
            _running = true;
            _reader = new Thread(ReadLoop);
            _reader.Name = "Stick stand-in";
            _reader.IsBackground = true;
            _reader.Start();
        }

        public void Stop()
        {
            _running = false;
            if (_reader != null)
            {
                _reader.Join(2000);
                _reader = null;
            }
            if (_terminal != null)
            {
                _terminal.Dispose();
                _terminal = null;
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private void ReadLoop()
        {
            while (_running)
            {
                byte[] data = _terminal.Read(200);
                if (_upload != null)
                {
                    ReceiveImage(data);
                    continue;
                }
                if (data.Length == 0)
                {
                    RequestJoins();
                    continue;
                }
                _buffer.Append(Encoding.ASCII.GetString(data));
                string text = _buffer.ToString();
                int end = 0;
                foreach (Match match in FrameRegex.Matches(text))
                {
                    end = match.Index + match.Length;
                    string command = match.Groups["Command"].Value;
                    string body = match.Groups["Data"].Value;
                    if (Hex.Crc(command + body) != match.Groups["Crc"].Value)
                    {
                        Trace("bad checksum: " + command + body);
                        continue;
                    }
                    Trace("< " + command + " " + body);
                    try
                    {
                        Handle(command, body);
                    }
                    catch (Exception ex)
                    {
                        Trace("error handling " + command + ": " + ex.Message);
                    }
                }
                // Keep an unfinished frame; drop what can't start one.
                _buffer.Remove(0, end);
                int header = _buffer.ToString().LastIndexOf(Header, StringComparison.Ordinal);
                if (header < 0 && _buffer.Length > 0)
                    _buffer.Length = 0;
                else if (header > 0)
                    _buffer.Remove(0, header);
            }
        }

        /// <summary>
        /// Every frame gets the next handle; the stick acknowledges it and the addressed module
        /// answers under the same handle.
        /// </summary>
        private void Handle(string pvCommand, string pvData)
        {
            int sequence = Interlocked.Increment(ref _sequence) & 0xFFFF;
            if (sequence == 0) sequence = Interlocked.Increment(ref _sequence) & 0xFFFF;
            string handle = Hex.U16(sequence);

            if (pvCommand == StackStatusRequest)
            {
                Send(AckReply, handle, AckSent);
                Send(StackStatusReply, handle, Hex.U64(Stick.Mac) + Hex.Bool(true) + Hex.Bool(StackUp) + Hex.U64(Coordinator.Mac) + Hex.U16(PanId) + Hex.U8(Channel));
                return;
            }

            if (pvCommand == AllowJoiningRequest && pvData.Length >= 2)
            {
                _joinAllowed = pvData.StartsWith("01", StringComparison.Ordinal);
                Send(AckReply, handle, AckSent);
                Send(AckReply, handle, _joinAllowed ? AckJoiningAllowed : AckJoiningClosed);
                return;
            }
            if (pvCommand == JoinPermission && pvData.Length == 18)
            {
                // The host allows (or refuses) a plug waiting to join: it joins the coordinator.
                Send(AckReply, handle, AckSent);
                SimulatedModule joining = Find(Hex.ToU64(pvData.Substring(2, 16)));
                if (pvData.StartsWith("01", StringComparison.Ordinal) && joining != null && !joining.Joined)
                {
                    joining.Joined = true;
                    Send(ModuleJoined, NextHandle(), Hex.U64(joining.Mac));
                }
                return;
            }
            if (pvCommand == PublicNetworksRequest)
            {
                // The network the coordinator forms: channel, stick, extended PAN id, unique id,
                // coordinator, PAN id, index.
                Send(AckReply, handle, AckSent);
                Send(PublicNetworkReply, handle, Hex.U8(Channel) + Hex.U64(Stick.Mac) + Hex.U64(0xDD00000000000000 | PanId) + Hex.U64(Coordinator.Mac ^ PanId)
                    + Hex.U64(Coordinator.Mac) + Hex.U16(PanId) + Hex.U8(0));
                Send(AckReply, handle, AckNetworksComplete);
                return;
            }
            if (pvCommand == OwnershipRequest && pvData.Length == 36)
            {
                // key, network index, network key, coordinator: the stick links to it.
                Send(AckReply, handle, AckSent);
                bool granted = Hex.ToU64(pvData.Substring(20, 16)) == Coordinator.Mac;
                if (granted) StackUp = true;
                Send(OwnershipReply, handle, Hex.U16(granted ? 1 : 0));
                return;
            }
            if (pvCommand == LoadScheduleRequest && pvData.Length == 4 + 8 * 4)
            {
                // The stick's schedule buffer: a byte address, then eight slot values.
                int slot = Hex.ToInt(pvData.Substring(0, 4)) / 2;
                for (int i = 0; i < 8 && slot + i < _scheduleBuffer.Length; i++)
                    _scheduleBuffer[slot + i] = (ushort)Hex.ToInt(pvData.Substring(4 + 4 * i, 4));
                Send(AckReply, handle, AckSent);
                return;
            }

            SimulatedModule module = pvData.Length >= 16 ? Find(Hex.ToU64(pvData.Substring(0, 16))) : null;
            // A module whose firmware knows no feature set gets the request refused like any
            // unknown command.
            if (!IsKnown(pvCommand) || pvData.Length < 16 || (pvCommand == FeatureSetRequest && (module == null || module.FeatureSet == null)))
            {
                Send(AckReply, handle, AckInvalid);
                return;
            }
            Send(AckReply, handle, AckSent);
            if (module == null || !module.Answering || !module.Joined || (module != Stick && !StackUp))
            {
                // Nothing in the network answers: the stick reports the frame undeliverable.
                Send(AckReply, handle, AckUndeliverable);
                return;
            }

            string mac = Hex.U64(module.Mac);
            string args = pvData.Substring(16);
            DateTime now = module.Now;
            switch (pvCommand)
            {
                case ResetRequest:
                    // The module acknowledges and starts again.
                    Send(AckReply, handle, AckResetDone + mac);
                    break;
                case ModuleInfoRequest:
                    byte flags = (byte)(module.RelayOn ? 1 : 0);
                    Send(ModuleInfoReply, handle, mac + Hex.U8(now.Year - 2000) + Hex.U8(now.Month) + Hex.U16(SimulatedModule.MinutesOfMonth(now))
                        + Hex.U32(module.CurrentLogAddress) + Hex.U8(flags) + "85" + module.HardwareVersion
                        + Hex.U32((uint)(module.FirmwareDate - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds) + Hex.U8(module.Type));
                    break;
                case CalibrationRequest:
                    Send(CalibrationReply, handle, mac + Hex.Float(module.GainA) + Hex.Float(module.GainB) + Hex.Float(module.OffsetTotal) + Hex.Float(module.OffsetNoise));
                    break;
                case PowerInfoRequest:
                    double rate = module.RawPulseRate(module.PowerWatts);
                    Send(PowerInfoReply, handle, mac + Hex.U16((int)Math.Round(rate)) + Hex.U16((int)Math.Round(rate * 8))
                        + Hex.U32(module.TotalPulses) + Hex.U32(0) + Hex.U16(0));
                    break;
                case ReadFlashRequest:
                    uint address = Hex.ToU32(args.Substring(0, 8));
                    StringBuilder entries = new StringBuilder();
                    for (uint i = 0; i < 4; i++) entries.Append(module.LogEntry(address + i * 8));
                    Send(ReadFlashReply, handle, mac + entries + Hex.U32(address));
                    break;
                case RelayRequest:
                    module.SetRelay(args.StartsWith("01", StringComparison.Ordinal));
                    Send(AckReply, handle, (module.RelayOn ? AckRelayOn : AckRelayOff) + mac);
                    break;
                case SetClockRequest:
                    // year, month, minutes into the month, log address, hour, minute, second, day of week
                    DateTime month = new DateTime(2000 + Hex.ToInt(args.Substring(0, 2)), Hex.ToInt(args.Substring(2, 2)), 1, 0, 0, 0, DateTimeKind.Utc);
                    DateTime day = month.AddMinutes(Hex.ToInt(args.Substring(4, 4))).Date;
                    DateTime set = day.AddHours(Hex.ToInt(args.Substring(16, 2))).AddMinutes(Hex.ToInt(args.Substring(18, 2))).AddSeconds(Hex.ToInt(args.Substring(20, 2)));
                    module.SetClock(set, Hex.ToU32(args.Substring(8, 8)) == SimulatedModule.LogBase);
                    Send(AckReply, handle, AckClockSet + mac);
                    break;
                case GetClockRequest:
                    Send(GetClockReply, handle, mac + Hex.U8(now.Hour) + Hex.U8(now.Minute) + Hex.U8(now.Second) + Hex.U8(SimulatedModule.DayOfWeek(now)) + Hex.Bool(module.ScheduleOn) + Hex.U16(module.ScheduleCrc));
                    break;
                case SetRtcRequest:
                    // BCD: second, minute, hour, day of week, day, month, year
                    module.SetClock(new DateTime(2000 + Hex.FromBcd(args.Substring(12, 2)), Hex.FromBcd(args.Substring(10, 2)), Hex.FromBcd(args.Substring(8, 2)),
                        Hex.FromBcd(args.Substring(4, 2)), Hex.FromBcd(args.Substring(2, 2)), Hex.FromBcd(args.Substring(0, 2)), DateTimeKind.Utc), false);
                    Send(AckReply, handle, AckRtcSet + mac);
                    break;
                case GetRtcRequest:
                    Send(GetRtcReply, handle, mac + Hex.Bcd(now.Second) + Hex.Bcd(now.Minute) + Hex.Bcd(now.Hour) + Hex.Bcd(SimulatedModule.DayOfWeek(now))
                        + Hex.Bcd(now.Day) + Hex.Bcd(now.Month) + Hex.Bcd(now.Year - 2000));
                    break;
                case PopulateRequest:
                    int index = Hex.ToInt(args.Substring(0, 2));
                    List<SimulatedModule> nodes = module == Coordinator ? NodeTable() : new List<SimulatedModule>();
                    Send(PopulateReply, handle, mac + (index < nodes.Count ? Hex.U64(nodes[index].Mac) : EmptySlot) + Hex.U8(index));
                    break;
                case ClearGroupsRequest:
                    module.ClearGroups();
                    Send(AckReply, handle, AckGroupsCleared + mac);
                    break;
                case ImageRequest:
                    if (module == Stick)
                    {
                        // The upload follows in raw mode.
                        Send(AckReply, handle, AckFlashErased);
                        _lastNak = DateTime.MinValue;
                        _upload = new ImageReceiver();
                    }
                    else if (Image != null)
                    {
                        new Thread(() => SendImage(module, handle)) { IsBackground = true }.Start();
                    }
                    break;
                case ImageValidationRequest:
                    DateTime? stamp = ImageReceiver.TimeStamp(module == Stick ? Image : module.Image);
                    Send(ImageValidationReply, handle, mac + Hex.U32(stamp.HasValue ? (uint)(stamp.Value - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds : 0));
                    break;
                case ImageActivateRequest:
                    // A plug restarts at once; the coordinator confirms first.
                    module.ActivateImage();
                    if (module.Type != SimulatedModule.TypePlug) Send(AckReply, handle, AckImageActivated + mac);
                    break;
                case SendScheduleRequest:
                    // One block (1..42) of the stick's buffer goes to the module.
                    int block = Hex.ToInt(args.Substring(0, 2));
                    int per = SimulatedModule.ScheduleSlots / 42;
                    ushort[] values = new ushort[per];
                    Array.Copy(_scheduleBuffer, (block - 1) * per, values, 0, per);
                    module.SetSchedule((block - 1) * per, values);
                    Send(SendScheduleReply, handle, mac + Hex.U8(block));
                    break;
                case ActivateScheduleRequest:
                    module.ScheduleOn = args.StartsWith("01", StringComparison.Ordinal);
                    Send(AckReply, handle, (module.ScheduleOn ? AckScheduleOn : AckScheduleOff) + mac);
                    break;
                case FillScheduleRequest:
                    module.FillSchedule((ushort)Hex.ToInt(args.Substring(0, 4)));
                    Send(AckReply, handle, AckScheduleFilled + mac);
                    break;
                case TimeBroadcastRequest:
                    Send(AckReply, handle, AckTimeBroadcast + mac);
                    break;
                case LogIntervalsRequest:
                    // usage (consumption) and production interval, in minutes
                    module.SetLogIntervals(Hex.ToInt(args.Substring(0, 4)), Hex.ToInt(args.Substring(4, 4)));
                    Send(AckReply, handle, AckLogIntervalsSet + mac);
                    break;
                case FeatureSetRequest:
                    // The feature bits travel inverted.
                    Send(FeatureSetReply, handle, mac + Hex.U64(~module.FeatureSet.Value));
                    break;
                case PingRequest:
                    DateTime sent = DateTime.UtcNow;
                    Send(PingReply, handle, mac + Hex.U8(module.SignalStrength) + Hex.U8(Math.Max(0, module.SignalStrength - 3)) + Hex.U16((int)(DateTime.UtcNow - sent).TotalMilliseconds + 8));
                    break;
            }
        }

        /// <summary>
        /// The image the stick holds, to hand on to plugs.
        /// </summary>
        public byte[] Image { get; private set; }

        /// <summary>
        /// An upload in raw mode: ask for the first block each second, then answer every block.
        /// </summary>
        private void ReceiveImage(byte[] pvData)
        {
            ImageReceiver upload = _upload;
            if (!upload.Started && pvData.Length == 0 && (DateTime.UtcNow - _lastNak).TotalSeconds >= 1)
            {
                _lastNak = DateTime.UtcNow;
                _terminal.Write(new[] { ImageReceiver.Nak });
                return;
            }
            byte[] answer = upload.Receive(pvData);
            if (answer.Length > 0) _terminal.Write(answer);
            if (upload.Image != null || upload.Cancelled)
            {
                if (upload.Image != null) Image = upload.Image;
                _upload = null;
                Trace("image received: " + (Image == null ? 0 : Image.Length) + " bytes");
            }
        }

        /// <summary>
        /// The stick sends its image to a plug in blocks of 6400 bytes, reporting each block.
        /// </summary>
        private void SendImage(SimulatedModule pvPlug, string pvHandle)
        {
            Send(AckReply, pvHandle, AckRemoteFlashErased);
            int blocks = (Image.Length + 6399) / 6400;
            for (int block = 1; block <= blocks; block++)
            {
                // Each block takes its time over the air.
                Thread.Sleep(400);
                PseudoTerminal terminal = _terminal;
                if (terminal != null) terminal.Write(Encoding.ASCII.GetBytes("OTA Blocknr: " + block + "00\r\n"));
            }
            pvPlug.Image = Image;
            Send(AckReply, pvHandle, AckBootloadDone);
        }

        /// <summary>
        /// A plug that is not in the network yet; it asks to join while joining is allowed.
        /// </summary>
        public SimulatedModule AddPlug(ulong pvMac, double pvLoadWatts)
        {
            SimulatedModule plug = new SimulatedModule(pvMac, SimulatedModule.TypePlug, pvLoadWatts, true, Coordinator.FirmwareDate, "070085000003");
            plug.Joined = false;
            plug.FeatureSet = 0;
            lock (_modules) _modules.Add(plug);
            return plug;
        }

        private void RequestJoins()
        {
            if (!_joinAllowed || (DateTime.UtcNow - _lastJoinRequest).TotalSeconds < 2) return;
            _lastJoinRequest = DateTime.UtcNow;
            foreach (SimulatedModule module in _modules.ToArray())
                if (!module.Joined) Send(JoinRequest, NextHandle(), Hex.U64(module.Mac));
        }

        private string NextHandle()
        {
            int sequence = Interlocked.Increment(ref _sequence) & 0xFFFF;
            return Hex.U16(sequence == 0 ? Interlocked.Increment(ref _sequence) & 0xFFFF : sequence);
        }

        private static bool IsKnown(string pvCommand)
        {
            switch (pvCommand)
            {
                case ResetRequest:
                case ModuleInfoRequest: case CalibrationRequest: case PowerInfoRequest: case ReadFlashRequest: case RelayRequest:
                case SetClockRequest: case GetClockRequest: case SetRtcRequest: case GetRtcRequest: case PopulateRequest: case PingRequest:
                case FeatureSetRequest: case ClearGroupsRequest: case TimeBroadcastRequest: case LogIntervalsRequest:
                case SendScheduleRequest: case ActivateScheduleRequest: case FillScheduleRequest:
                case ImageRequest: case ImageValidationRequest: case ImageActivateRequest:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The coordinator's table of the plugs that joined its network.
        /// </summary>
        private List<SimulatedModule> NodeTable()
        {
            List<SimulatedModule> nodes = new List<SimulatedModule>();
            foreach (SimulatedModule module in _modules)
            {
                if (module.Type == SimulatedModule.TypePlug && module.Joined) nodes.Add(module);
            }
            return nodes;
        }

        private void Send(string pvCommand, string pvHandle, string pvData)
        {
            string body = pvCommand + pvHandle + pvData;
            Trace("> " + pvCommand + " " + pvHandle + " " + pvData);
            PseudoTerminal terminal = _terminal;
            if (terminal != null)
            {
                terminal.Write(Encoding.ASCII.GetBytes(Header + body + Hex.Crc(body) + "\r\n"));
            }
        }

        private void Trace(string pvLine)
        {
            Action<string> log = Log;
            if (log != null) log(pvLine);
        }
    }
}
