using System;

namespace Valnelix.Util
{
    public class Constant
    {
        // flash memorybegin en eind
        public const uint MIN_LOG_FLASH = 0x044000; // hex adress op de stick nodes 
        public const uint MAX_LOG_FLASH = 0x072FF8; // hex adress op de stick nodes 

        public static DateTime NULLDATE = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        public static DateTime VALNELIX_EPOCH = new DateTime(2007, 6, 1, 0, 0, 0, DateTimeKind.Utc);
        public static DateTime VALNELIX_FW2EPOCH = new DateTime(2009, 7, 1, 0, 0, 0, DateTimeKind.Utc);
        public static DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        public static DateTime VALNELIX_MINDATE = new DateTime(2007, 6, 1, 0, 0, 0, DateTimeKind.Utc);
        public static DateTime VALNELIX_VALIDDATE = new DateTime(2007, 10, 1, 0, 0, 0, DateTimeKind.Utc);
        public static DateTime VALNELIX_IGNOREDATE = new DateTime(2007, 6, 2, 0, 0, 0, DateTimeKind.Utc);
        public static DateTime VALNELIX_MAXDATE = new DateTime(2999, 12, 31, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Tiny non-zero values act as markers for empty or missing log slots, so they can be told
        /// apart from real zero readings.
        /// </summary>
        public const double EMPTY_LOG_VALUE = 1e-09; // 1e-09 kWh
        public const double UNEXISTING_LOG_VALUE = 2e-09;  // 2e-09 kWh
        /// <summary>
        /// Smallest real consumption value. The string form must be kept equal to the double.
        /// </summary>
        public const double MINIMAL_LOG_VALUE = 0.001; // 1e-3 kWh
        public const string MINIMAL_LOG_VALUE_STRING = "0.001"; // 1e-3 kWh
        public const double MINIMAL_PRODUCTION_LOG_VALUE = 0.002; // 2e-3 kWh
        public const string MINIMAL_PRODUCTION_LOG_VALUE_STRING = "0.002"; // 2e-3 kWh
        /// <summary>
        /// Values at or below NON_LOG_VALUE_HIGH are treated as carrying no log data.
        /// </summary>
        public const double NONE_LOG_VALUE = 1e-100;  // 1e-100
        public const double NON_LOG_VALUE_HIGH = 1e-50;  // > 1e-50 

        /// <summary>
        /// Feature flags are distinct powers of two, so they can be combined with bitwise OR and
        /// tested with AND.
        /// </summary>
        public const int FEATURE_WEBSERVER = 1;
        public const int FEATURE_INTERVAL = 2;
        public const int FEATURE_BIDIRECTIONAL = 4;
        public const int FEATURE_MULTINETWORK = 8;
        public const int FEATURE_EXPORT = 16;
        public const int FEATURE_STRETCHLITE = 32;

        // onorthodox timings eigenlijk voor de testomgeving ( met xml server mee lopend )
        public static int OFFLINE_TIMEOUT_SECONDS = 180; // 3 minuten default 180 second for offline ( dus 3 minuten niets gehoord )
        public static int ALIVE_SED_TIMEOUT_SECONDS = 10; // 10 second voor offline ( dus 10 second gehoord )
        public static int INFO_EXPIRATION_SECONDS = 60; // 60 seconden info blijft alive ( 2s 3t )
        public static int NODE_INFO_REFRESH_DELAY_SECONDS = 2; // 2 seconden wachten met eerste refresh ( als uiteindelijk het netwerk goed is opgestart ) 
        public static int NODE_INFO_REFRESH_INTERVAL_PER_NODE_SECONDS = 3; // 3 seconden tussen 2 nodes
        public static int NODE_UPDATE_EVENT_INTERVAL_SECONDS = 30; // 30 seconden tussen 2 updates
        public static int NODE_LOG_REFRESH_DELAY_SECONDS = 180; // 3 minuten wachten met eerste refresh ( als uiteindelijk het netwerk goed is opgestart 
        public static int NODE_LOG_REFRESH_INTERVAL_SECONDS = 900; // 15 minuten tussen 2 nodes ophalen
        public static int NETWORK_STATUS_CHECK_INTERVAL_SECONDS = 60; // 1 minuut check of het netwerk wel goed is
        public static int SCAN_PORTS_INTERVAL_SECONDS = 60; // 1 maal per minuut nog eens checken ivm USB aanmelden verandert
        public static int GET_OWNERSHIP_INTERVAL_SECONDS = 30; // 1 maal per 0.5 minuut de ownership checken
        public static int UPLOAD_DATA_DELAY_MINUTES = 5; // 5 minuten wachten voor datagen gaat uploaden
        public static int UPLOAD_DATA_INTERVAL_MINUTES = 25; // 1 maal per 25 minuten de power data uploaden


        public static int ANNOUNCE_INTERVAL_MINUTES = 25;
    }
}
