// Stand-in: one simulated module of the stick's network (the stick itself, the network
// coordinator or a plug). It keeps its own MAC, relay, load, clock, calibration, log intervals and
// meter log; StickSimulator computes every reply from this state.
using System;
using System.Collections.Generic;

namespace StickStandIn
{
    public class SimulatedModule
    {
        /// <summary>
        /// Meter pulses per watt-second at unit calibration.
        /// </summary>
        public const double PulsesPerWattSecond = 0.4689385193;

        /// <summary>
        /// Flash address of the first log entry; each entry (one log interval) takes 8 address units.
        /// </summary>
        public const uint LogBase = 278528;

        /// <summary>
        /// A week of quarter hours: the switching schedule's slots.
        /// </summary>
        public const int ScheduleSlots = 672;

        public const byte TypeStick = 0;
        public const byte TypeCoordinator = 1;
        public const byte TypePlug = 2;

        private readonly object _lock = new object();
        private readonly List<KeyValuePair<DateTime, double>> _powerChanges = new List<KeyValuePair<DateTime, double>>();
        private readonly Dictionary<ulong, ulong> _groups = new Dictionary<ulong, ulong>();
        private readonly ushort[] _schedule = new ushort[ScheduleSlots];
        private readonly List<string> _log = new List<string>();
        private bool _relayOn;
        private DateTime _logStart;
        private DateTime _logged;
        private DateTime _nextEntry;

        public SimulatedModule(ulong pvMac, byte pvType, double pvLoadWatts, bool pvRelayOn, DateTime pvFirmwareDate, string pvHardware)
        {
            Mac = pvMac;
            Type = pvType;
            LoadWatts = pvLoadWatts;
            FirmwareDate = pvFirmwareDate;
            HardwareVersion = pvHardware;
            GainA = 1.0f;
            SignalStrength = 70;
            _relayOn = pvRelayOn;
            Answering = true;
            Joined = true;
            FillSchedule(0xFFFF);
            UsageInterval = 60;

            // The module has been metering for a while: eight complete hours are in its log.
            DateTime now = DateTime.UtcNow;
            _logStart = _logged = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0, DateTimeKind.Utc).AddHours(-8);
            _nextEntry = _logStart.AddHours(1);
            _powerChanges.Add(new KeyValuePair<DateTime, double>(_logStart.AddDays(-1), PowerWatts));
        }

        public ulong Mac { get; private set; }

        public byte Type { get; private set; }

        /// <summary>
        /// What the appliance on the plug draws while the relay is on.
        /// </summary>
        public double LoadWatts { get; private set; }

        public DateTime FirmwareDate { get; private set; }

        /// <summary>
        /// Twelve digits, sent as the module's hardware (part) number.
        /// </summary>
        public string HardwareVersion { get; private set; }

        public float GainA { get; set; }
        public float GainB { get; set; }
        public float OffsetTotal { get; set; }
        public float OffsetNoise { get; set; }

        /// <summary>
        /// False until the plug has joined the coordinator's network.
        /// </summary>
        public bool Joined { get; set; }

        /// <summary>
        /// False while the module is out of reach (unplugged): nothing it is sent arrives.
        /// </summary>
        public bool Answering { get; set; }

        /// <summary>
        /// The features the firmware reports; null when it knows no feature set request.
        /// </summary>
        public ulong? FeatureSet { get; set; }

        /// <summary>
        /// Received signal strength reported by ping.
        /// </summary>
        public byte SignalStrength { get; set; }

        /// <summary>
        /// The module clock runs this far from the real (UTC) time.
        /// </summary>
        public TimeSpan ClockOffset { get; set; }

        public DateTime Now
        {
            get { return DateTime.UtcNow + ClockOffset; }
        }

        public bool RelayOn
        {
            get { lock (_lock) return _relayOn; }
        }

        public double PowerWatts
        {
            get { lock (_lock) return _relayOn ? LoadWatts : 0; }
        }

        public void SetRelay(bool pvOn)
        {
            lock (_lock)
            {
                _relayOn = pvOn;
                _powerChanges.Add(new KeyValuePair<DateTime, double>(DateTime.UtcNow, PowerWatts));
            }
        }

        /// <summary>
        /// Broadcast groups the relay answers to: group MAC and port mask (bit 0 is port 1).
        /// </summary>
        public void AddGroup(ulong pvGroup, ulong pvPortMask)
        {
            lock (_lock)
            {
                ulong mask;
                _groups.TryGetValue(pvGroup, out mask);
                _groups[pvGroup] = mask | pvPortMask;
            }
        }

        public void ClearGroups()
        {
            lock (_lock) _groups.Clear();
        }

        public int GroupCount
        {
            get { lock (_lock) return _groups.Count; }
        }

        /// <summary>
        /// A firmware image sent to the module (not activated), or null.
        /// </summary>
        public byte[] Image { get; set; }

        /// <summary>
        /// Starts the image it was sent: its firmware is then the image's.
        /// </summary>
        public void ActivateImage()
        {
            DateTime? stamp = ImageReceiver.TimeStamp(Image);
            if (stamp.HasValue) FirmwareDate = stamp.Value;
        }

        /// <summary>
        /// The schedule runs (switches the relay) while on.
        /// </summary>
        public bool ScheduleOn { get; set; }

        public void SetSchedule(int pvFirst, ushort[] pvValues)
        {
            lock (_lock) Array.Copy(pvValues, 0, _schedule, pvFirst, pvValues.Length);
        }

        /// <summary>
        /// Every slot the same value (0xFFFF erases the schedule).
        /// </summary>
        public void FillSchedule(ushort pvValue)
        {
            lock (_lock) for (int i = 0; i < _schedule.Length; i++) _schedule[i] = pvValue;
        }

        public ushort[] Schedule
        {
            get { lock (_lock) return (ushort[])_schedule.Clone(); }
        }

        /// <summary>
        /// The checksum the module reports for its schedule: the frame CRC over the slot values,
        /// high byte first.
        /// </summary>
        public ushort ScheduleCrc
        {
            get
            {
                char[] bytes = new char[ScheduleSlots * 2];
                lock (_lock)
                    for (int i = 0; i < ScheduleSlots; i++)
                    {
                        bytes[2 * i] = (char)(_schedule[i] >> 8);
                        bytes[2 * i + 1] = (char)(_schedule[i] & 0xFF);
                    }
                return (ushort)Hex.ToInt(Hex.Crc(new string(bytes)));
            }
        }

        /// <summary>
        /// Minutes of usage in each log entry (0: none logged).
        /// </summary>
        public int UsageInterval { get; private set; }

        /// <summary>
        /// Minutes of production in each production entry; the simulated plugs only draw power,
        /// so they log none.
        /// </summary>
        public int ProductionInterval { get; private set; }

        /// <summary>
        /// New log intervals; the entries written so far stay, the next ends on the new interval.
        /// </summary>
        public void SetLogIntervals(int pvUsage, int pvProduction)
        {
            lock (_lock)
            {
                WriteLog();
                UsageInterval = pvUsage;
                ProductionInterval = pvProduction;
                _nextEntry = IntervalStart(Now).AddMinutes(pvUsage);
            }
        }

        /// <summary>
        /// Sets the module clock (the entries due by the old clock are written first); with
        /// pvRestartLog the log starts again at the current interval.
        /// </summary>
        public void SetClock(DateTime pvNow, bool pvRestartLog)
        {
            lock (_lock)
            {
                WriteLog();
                ClockOffset = pvNow - DateTime.UtcNow;
                if (pvRestartLog)
                {
                    DateTime start = IntervalStart(Now);
                    _log.Clear();
                    _logStart = _logged = DateTime.UtcNow - (Now - start);
                    _nextEntry = start.AddMinutes(UsageInterval);
                }
            }
        }

        /// <summary>
        /// Module time at which the usage interval holding pvTime began (intervals count from
        /// midnight).
        /// </summary>
        private DateTime IntervalStart(DateTime pvTime)
        {
            int minutes = (int)(pvTime - pvTime.Date).TotalMinutes;
            return pvTime.Date.AddMinutes(UsageInterval > 0 ? minutes - minutes % UsageInterval : minutes);
        }

        /// <summary>
        /// Writes an entry for each interval whose end the module clock has passed: the raw
        /// pulses counted since the entry before, stamped with the module time of the interval's
        /// end (year since 2000, month, minutes into the month). Callers hold the lock.
        /// </summary>
        private void WriteLog()
        {
            DateTime now = DateTime.UtcNow;
            while (UsageInterval > 0 && now + ClockOffset >= _nextEntry)
            {
                // A clock set ahead by more than an interval ends the skipped ones at once.
                DateTime end = _nextEntry - ClockOffset < _logged ? _logged : _nextEntry - ClockOffset;
                double seconds = (end - _logged).TotalSeconds;
                int pulses = seconds <= 0 ? 0 : (int)Math.Round(RawPulseRate(Energy(_logged, end) / seconds) * seconds);
                _log.Add(Hex.U8(_nextEntry.Year - 2000) + Hex.U8(_nextEntry.Month) + Hex.U16(MinutesOfMonth(_nextEntry)) + Hex.U32(unchecked((uint)pulses)));
                _logged = end;
                _nextEntry = _nextEntry.AddMinutes(UsageInterval);
            }
        }

        /// <summary>
        /// Index of the log entry (interval) now being filled.
        /// </summary>
        public int CurrentLogIndex
        {
            get
            {
                lock (_lock)
                {
                    WriteLog();
                    return _log.Count;
                }
            }
        }

        public uint CurrentLogAddress
        {
            get { return LogBase + (uint)CurrentLogIndex * 8; }
        }

        /// <summary>
        /// Energy drawn between two real times, in watt-seconds.
        /// </summary>
        public double Energy(DateTime pvFrom, DateTime pvTo)
        {
            lock (_lock)
            {
                double energy = 0;
                for (int i = 0; i < _powerChanges.Count; i++)
                {
                    DateTime start = _powerChanges[i].Key > pvFrom ? _powerChanges[i].Key : pvFrom;
                    DateTime end = i + 1 < _powerChanges.Count && _powerChanges[i + 1].Key < pvTo ? _powerChanges[i + 1].Key : pvTo;
                    if (end > start)
                    {
                        energy += _powerChanges[i].Value * (end - start).TotalSeconds;
                    }
                }
                return energy;
            }
        }

        /// <summary>
        /// Raw meter pulses per second for a power, undoing the module's calibration
        /// (corrected = GainB * (raw + noise)^2 + GainA * (raw + noise) + offset).
        /// </summary>
        public double RawPulseRate(double pvWatts)
        {
            if (pvWatts == 0)
            {
                return 0;
            }
            double corrected = pvWatts * PulsesPerWattSecond - OffsetTotal;
            double x = GainB == 0
                ? corrected / GainA
                : (-GainA + Math.Sqrt(GainA * GainA + 4 * GainB * corrected)) / (2 * GainB);
            return x - OffsetNoise;
        }

        /// <summary>
        /// Raw pulses counted since the log started.
        /// </summary>
        public uint TotalPulses
        {
            get
            {
                DateTime start;
                lock (_lock) start = _logStart;
                DateTime now = DateTime.UtcNow;
                double seconds = (now - start).TotalSeconds;
                return seconds <= 0 ? 0 : (uint)Math.Round(RawPulseRate(Energy(start, now) / seconds) * seconds);
            }
        }

        /// <summary>
        /// The log entry at a flash address as it stands in flash (see WriteLog). Entries not
        /// written yet read as erased flash.
        /// </summary>
        public string LogEntry(uint pvAddress)
        {
            int index = (int)((long)pvAddress - LogBase) / 8;
            lock (_lock)
            {
                if (pvAddress < LogBase || index >= CurrentLogIndex)
                {
                    return "FFFFFFFFFFFFFFFF";
                }
                return _log[index];
            }
        }

        public static int MinutesOfMonth(DateTime pvTime)
        {
            return ((pvTime.Day - 1) * 24 + pvTime.Hour) * 60 + pvTime.Minute;
        }

        /// <summary>
        /// Monday 1 .. Sunday 7.
        /// </summary>
        public static int DayOfWeek(DateTime pvTime)
        {
            return pvTime.DayOfWeek == System.DayOfWeek.Sunday ? 7 : (int)pvTime.DayOfWeek;
        }
    }
}
