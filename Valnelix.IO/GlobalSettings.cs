#region

using System;
using System.Globalization;
using System.IO.Ports;
using System.Text;

#endregion

namespace Valnelix.IO
{
    /// <summary>
    /// Process-wide settings shared by every connection; changing one affects all open interfaces.
    /// </summary>
    public static class GlobalSettings
    {
        /// <summary>
        /// The initial ( Default ) minimal command timeout value in ms
        /// </summary>
        internal const Int32 InitialMinimalCommandTimeout = 6000;

        /// <summary>
        /// Minimum power log data
        /// </summary>
        public const UInt32 MinPowerLogFlash = 278528;

        /// <summary>
        /// Maximum power log data
        /// </summary>
        public const UInt32 MaxPowerLogFlash = 471032;

        /// <summary>
        /// Fixed at 64 and read-only; there is no setter to change it.
        /// </summary>
        public static Int32 NCNodeTableSize
        {
            get { return 64; }
        }

        /// <summary>
        /// The network key
        /// </summary>
        internal static UInt64 NETWORK_KEY
        {
            // Always zero; there is no setter.
            get { return 0UL; }
        }

        /// <summary>
        /// The flash address
        /// </summary>
        internal static UInt32 FLASH_ADDR
        {
            // Always UInt32.MaxValue; there is no setter.
            get { return UInt32.MaxValue; }
        }

        /// <summary>
        /// The flash address of the log data
        /// </summary>
        internal static UInt32 FLASH_ADDR_LOGDATA
        {
            // Log data starts at the lower bound of the power log flash range, 278528.
            get { return MinPowerLogFlash; }
        }

        /// <summary>
        /// The serial defaults are read through the public properties below and can be changed at
        /// run time.
        /// </summary>
        private static Int32 _baudRate = 115200;
        private static Parity _parity = Parity.None;
        private static Encoding _encoding = Encoding.UTF8;
        private static Int32 _dataBits = 8;
        private static String _newLine = "\r\n";
        private static Int32 _readTimeout = 1000;
        /// <summary>
        /// Local DateTime with unspecified kind, even though the property summary calls it UTC.
        /// </summary>
        private static DateTime _valnelixEpoch = new DateTime(2007, 6, 1);
        private static Boolean _CheckTimeoutAck = true;
        private static Boolean _SkipActiveModuleOnDequeue = true;
        /// <summary>
        /// Delay in ms; the name ties it to the network handle being received.
        /// </summary>
        private static Int32 _delayAfterNetworkHandleReceived = 35;
        /// <summary>
        /// Read-only through RequestQueueSize, so this default of 170 is the value callers always
        /// see.
        /// </summary>
        private static Int32 _RequestQueueSize = 170;
        /// <summary>
        /// Shared by all formatting that uses Culture; replace it with an IFormatProvider, since no
        /// setter checks for null.
        /// </summary>
        private static IFormatProvider _culture = new CultureInfo("nl-NL");

        //Debug
        private static Boolean _writeTimeoutDataToDebug = true;
        private static Boolean _writeRawDataToDebug = true;
        private static Boolean _writeCommandDetailsToDebug = true;
        private static Boolean _writeCommandStateChangesToDebug = true;

        /// <summary>
        /// Specifies the path where the protocol files located
        /// </summary>
        public static String ProtocolFileLocation { get; set; }

        /// <summary>
        /// Specifies the path where additional protocol files are located
        /// </summary>
        public static String AdditionalProtocolFileLocation { get; set; }

        /// <summary>
        /// Serial port BaudRate
        /// </summary>
        public static Int32 SerialBaudRate
        {
            get { return _baudRate; }
            set { _baudRate = value; }
        }

        /// <summary>
        /// The serial port parity
        /// </summary>
        public static Parity SerialParity
        {
            get { return _parity; }
            set { _parity = value; }
        }

        /// <summary>
        /// The serial port encoding
        /// </summary>
        public static Encoding SerialEncoding
        {
            get { return _encoding; }
            set { _encoding = value; }
        }

        /// <summary>
        /// The serial port databits
        /// </summary>
        public static Int32 SerialDataBits
        {
            get { return _dataBits; }
            set { _dataBits = value; }
        }

        /// <summary>
        /// The serial port newline character
        /// </summary>
        public static String SerialNewLine
        {
            get { return _newLine; }
            set { _newLine = value; }
        }

        /// <summary>
        /// The serial port read time outs
        /// </summary>
        public static Int32 SerialReadTimeout
        {
            get { return _readTimeout; }
            set { _readTimeout = value; }
        }

        /// <summary>
        /// Write timed out data to debug window if possible
        /// </summary>
        public static Boolean WriteTimeoutDataToDebug
        {
            get { return _writeTimeoutDataToDebug; }
            set { _writeTimeoutDataToDebug = value; }
        }

        /// <summary>
        /// Write all data to debug window when connection is open
        /// </summary>
        public static Boolean WriteRawDataToDebug
        {
            get { return _writeRawDataToDebug; }
            set { _writeRawDataToDebug = value; }
        }

        /// <summary>
        /// Write command details to the debug window
        /// </summary>
        public static Boolean WriteCommandDetailsToDebug
        {
            get { return _writeCommandDetailsToDebug; }
            set { _writeCommandDetailsToDebug = value; }
        }

        /// <summary>
        /// Write command state changes to the debug window
        /// Requirements: WriteCommandDetailsToDebug must be enabled and LogLevel 3 or higher required
        /// </summary>
        public static Boolean WriteCommandStateChangesToDebug
        {
            get { return _writeCommandStateChangesToDebug; }
            set { _writeCommandStateChangesToDebug = value; }
        }

        /// <summary>
        /// The valnelix data timestamp UTC epoch
        /// </summary>
        public static DateTime ValnelixEpoch
        {
            // Read-only; every conversion based on this epoch shares the same fixed start.
            get { return _valnelixEpoch; }
        }

        /// <summary>
        /// Checks the network ack on all relays / sense modules after initialization
        /// </summary>
        public static Boolean CheckTimeoutAck
        {
            get { return _CheckTimeoutAck; }
            set { _CheckTimeoutAck = value; }
        }

        /// <summary>
        /// Whether a request for a module that is already active is passed over when the queue is
        /// dequeued.
        /// </summary>
        public static Boolean SkipActiveModuleOnDequeue
        {
            get { return _SkipActiveModuleOnDequeue; }
            // The setter stores the value that is assigned.
            set { _SkipActiveModuleOnDequeue = value; }
        }

        public static Int32 DelayAfterNetworkHandleReceived
        {
            get { return _delayAfterNetworkHandleReceived; }
            set { _delayAfterNetworkHandleReceived = value; }
        }

        /// <summary>
        /// Returns or sets the maximum size of the request queue
        /// When this queue is exceeded the queue request will be rebuild automatically.
        /// The queue is only rebuild when the busy count is equal to 0
        /// Keep in mind that this effects the memory usage and processing speed 
        /// so increase this count when nessecary
        /// </summary>
        public static Int32 RequestQueueSize
        {
            get { return _RequestQueueSize; }
        }

        /// <summary>
        /// Global used CultureInfo
        /// This is only used for formatting bytes, strings and some other fields
        /// </summary>
        public static IFormatProvider Culture
        {
            get { return _culture; }
            // No check is made, so a null value is stored as it is.
            set
            {
                _culture = value;
            }
        }

        /// <summary>
        /// Specifies the sense minimal temperature boundary for star switching mode
        /// </summary>
        public static Int32 SenseMinimalTemperatureBoundary { get; set; }
    }
}
