/*
 * Turns flash log records read from modules into entries with a flash address, derived block
 * number, timestamp and suspicion flag. Each subclass copies the fields of one record type and
 * formats them through Text.
 */
using System;

using Valnelix.IO;
using Valnelix.IO.Network;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Queue;
using Valnelix.IO.Results;
using Valnelix.IO.Results.Flash;
using Valnelix.Util;

namespace NorlaVan
{
    internal abstract class LogEntry
    {
        public uint address;
        public uint blocknr;
        public DateTime timestamp;
        public bool suspicious;

        public abstract string Text
        {
            get;
        }

        public LogEntry(PWFlashEntry entry)
        {
            address = entry.FlashAddress;
            // Each 32 address steps past 278528 raise the block number by one, e.g. address 278624
            // gives (96 >> 5) = 3.
            blocknr = (address - 278528) >> 5;
            // Remains DateTime.MinValue unless a subclass sets a timestamp.
            timestamp = DateTime.MinValue;
        }
    }

    internal class LogPowerEntry : LogEntry
    {
        public long pulses;
        /// <summary>
        /// Stores the raw pulse count unchanged; Text prints it as a plain integer.
        /// </summary>
        public LogPowerEntry(PWCircleLogDataFlashEntry entry)
            : base(entry)
        {
            timestamp = entry.YearMonthMinute.Value;
            suspicious = entry.SuspectedError;
            pulses = entry.RawPulses;
        }

        public override string Text
        {
            get
            {
                return string.Format("{0}",  pulses);
            }
        }

    }

    internal class LogSenseEntry : LogEntry
    {
        public double temperature;
        public double humidity;
        public LogSenseEntry(PWSenseLogDataFlashEntry entry)
            : base(entry)
        {
            timestamp = entry.YearMonthMinute.Value;
            suspicious = entry.SuspectedError;
            temperature = entry.Temperature;
            humidity = entry.Humidity;
        }
        public override string Text
        {
            get
            {
                // Temperature is shown with one decimal and humidity rounded to a whole number,
                // e.g. 21.47 and 47.6 give "21.5°  48%".
                return string.Format("{0:0.0}°  {1:0}%", temperature, humidity);
            }
        }

    }

    internal class LogScanEntry : LogEntry
    {
        public string action;
        public int lightlevel;
        public LogScanEntry(PWScanLogDataFlashEntry entry)
            : base(entry)
        {
            timestamp = entry.YearMonthMinute.Value;
            suspicious = entry.SuspectedError;
            // The logged action is stored as its ToString text and shown next to the light level
            // in parentheses.
            action = entry.LoggedAction.ToString();
            lightlevel = entry.LightLevel;
        }

        public override string Text
        {
            get
            {
                return string.Format("{0}  ({1})", action, lightlevel);
            }
        }

    }

}
