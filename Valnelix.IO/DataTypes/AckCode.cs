using System.Linq;

namespace Valnelix.IO.DataTypes
{
	/// <summary>
	/// Int-backed, so the negative codes can sit beside the byte-sized HN_ codes in one type.
	/// </summary>
	enum AckCode : int
	{
		/// <summary>
		/// Negative values lie outside the 0x90 to 0xFA range used by the HN_ codes, so they never
		/// collide with a code read from a reply.
		/// </summary>
		MC_PORT_CLOSED = -2,
		MC_NO_ACK = -1,
		/// <summary>
		/// None (0) is also the default of an unset AckCode field.
		/// </summary>
		None = 0x0,

		/// <summary>
		/// Codes below are not declared in numeric order. Keep every value unique, because C#
		/// allows duplicate enum values and ToString would then return either name.
		/// </summary>
		HN_DEFAULT_ACK = 0xA0,    // No issues reported, no extra data available.
		HN_DEFAULT_NACK = 0xA1,    // Received data with BAD crc. Retransmit needed!
		
		HN_EMBER_STACK_ERROR = 0xC0,   // Received ZNet command while not associated to a network.
		HN_OK = 0xC1,    // Command send to MAC or procesed.
		HN_COMMAND_INVALID = 0xC2,   // Received command not valid.
		HN_COMMAND_NOT_ALLOWED = 0xC3,   // Received command not allowed in current state.
		HN_CANNOT_JOIN_NETWORK = 0xC4,   // Join network FAILED or node tried to join himself.
		HN_EXCEEDING_TABLEINDEX = 0xC5,   // Request for non-existing index in table.
		HN_FLASH_ERROR = 0xC6,   // Error during flash write.
		HN_NODE_CHANGE_ACCEPTED = 0xC7,   // Node will reboot into the appliction with the new type
		HN_BOOTLOAD_ABORTED = 0xC8,   // Boeotloaded was canceled because answer on broadcast was not received in time.
		HN_BOOTLOAD_DONE = 0xC9,   // Succesfully bootloaded node.
		HN_IMAGE_VALID = 0xCA,   // Firmware image is valid for this module.
		HN_IMAGE_INVALID = 0xCB,   // Firmware image is invalid for this module.
		HN_IMAGE_CHECK_TIMEOUT = 0xCC,   // After broadcast no nodes replied.
		HN_PING_TIMEOUT_1SEC = 0xCD,   // No ping reply received in 1 second.
		HN_PUBLIC_NETWORK_INFO_COMPLETE = 0xCE,   // Public available information about network is collected
		HN_FLASH_ERASED = 0xCF,   // For starting the bootload sequence with real Circle+
		HN_REMOTE_FLASH_ERASED = 0xD0,   // After erasing local flash.
		HN_DONE_READING_POWERMETERINFO_LOGDATA = 0xD1,   // Done reading POWERMETERINFO & LOGDATA events from flash

		/// <summary>
		/// 0xD2 to 0xD4 have no name, and a reply carrying one casts to an unnamed AckCode value.
		/// </summary>
		HN_CANCEL_READ_POWERMETERINFO_LOGDATA = 0xD5,   // Cancel reading POWERMETERINFO & LOGDATA events from flash
		HN_TIMEOUT_POWERMETERINFO_LOGDATA = 0xD6,   // Done reading POWERMETERINFO & LOGDATA events from flash
		HN_SETYEARMONTHANDFLASHADDRESS_DONE = 0xD7,   // Done setting the year and month at the statistical counters
		/// <summary>
		/// The relay on and off acknowledgements are 0xD8 and 0xDE, which are not adjacent, so test
		/// them by name rather than by range.
		/// </summary>
		HN_SETRELAISPOSITION_ON = 0xD8,   // Relais SET event
		/// <summary>
		/// The allow-join receipt has two codes, 0xD9 for _1 and 0xDD for _0.
		/// </summary>
		HN_ALLOWNEWNODESTOJOIN_ACK_1 = 0xD9,   // Receipt duplicating command
		HN_SETCALIBPARAMETERS_ACK = 0xDA,   // Stored values in flash
		HN_SYNCHRONIZE_NC_ACK = 0xDC,   // Trigger on SYNCHRONIZE_NC (NC -> Circle+) ACK response which the real Circle+ always replies with..
		HN_ALLOWNEWNODESTOJOIN_ACK_0 = 0xDD,   // Receipt duplicating command
		HN_SETRELAISPOSITION_OFF = 0xDE,   // Relais SET event
		HN_SETRTCDATA_ACK = 0xDF,   // Command is granted
		HN_SENDSWITCHBLOCK_NACK = 0xE0,   // Block programming already busy
		HN_STATUS_102 = 0xE1,   // General status report field
		HN_SETRELAISPOSITION_DENIED = 0xE2,   // Relais action denied
		HN_ACTIVATESWITCHSCHEDULE_ON = 0xE4,   // Enukater ON command (ZigBee variant on HN_SETRELAISPOSITION_ON
		HN_ACTIVATESWITCHSCHEDULE_OFF = 0xE5,  // Enukater OFF command (ZigBee variant on HN_SETRELAISPOSITION_OFF
		HN_ACKSETPN = 0xE6,   // Parse table cleared.
		HN_SETRTCDATA_NACK = 0xE7,   // Command is not granted
		HN_IMAGE_ACTIVATE_ACK = 0xE8,   // NodeEnd message received while image invalid.
		HN_STARTPINGRUN_ACK = 0xE9,
		HN_STOPPINGRUN_ACK =   0xEA,
		HN_PINGRUNBUSY =   0xEB,   // Ping run already running
		HN_PINGRUNFINISHED =   0xEC,
		HN_GROUPMAC_ADDED =    0xED,   // Circle+/ Stealth has added a group-MAC
		HN_GROUPMAC_REMOVED =    0xEE,   // Circle+/ Stealth has removed a group-MAC
		HN_GROUPMAC_NOT_ADDED =    0xEF,   // Failed to add a group-MAC
		HN_GROUPMAC_NOT_REMOVED =    0xF0,   // Failed to remove a group-MAC
		HN_ACKSETBROADCASTTIMEINTERVAL =    0xF1,   // Set time broadcast interval
		HN_REPLYROLECHANGED_OK =    0xF2,   // The requested role change has been done
		HN_REPLYROLECHANGED_NOT_OK =    0xF3,   // Assignment of the requested role failed
		HN_ACKSETHANDLESON = 0xF4,   // Set HandlesOn flag
		HN_ACKSETHANDLESOFF = 0xF5,   // Set HandlesOn flag
		HN_ACKSETSLEEPBEHAVIOR = 0xF6,   // Set SleepBehaviour flag
		HN_ACKREQUESTSELFREMOVALFROMNETWORK = 0xF7,   // This node will kick itself out of the network
		HN_ACKSETPOWERRECORDING = 0xF8,     // This node will set power recording on and off
		HN_ACKCLEARGROUPMACTABLE = 0xF9,
		HN_ACKFILLSWITCHSCHEDULE = 0xFA,

        /// <summary>
        /// The EnOcean codes fill 0x90 to 0x9F, but ACK and NACK do not alternate by parity (0x9A
        /// and 0x9B are both ACKs), so compare against named values.
        /// </summary>
        HN_ACK_ENOCEAN_SENDRAWMESSAGE_ACK   = 0x90,     // Send 'raw' order messages
		HN_ACK_ENOCEAN_SENDRAWMESSAGE_NACK = 0x91,
		HN_ACK_ENOCEAN_TEACH_ACK = 0x92,
		HN_ACK_ENOCEAN_TEACH_NACK = 0x93,
		HN_ACK_ENOCEAN_CLEARIDTABLE_ACK = 0x94,
		HN_ACK_ENOCEAN_ADDTOIDTABLE_ACK = 0x95,
		HN_ACK_ENOCEAN_ADDTOIDTABLE_NACK = 0x96,
		HN_ACK_ENOCEAN_ADDTOIDTABLE_NACK_FULL = 0x97,
		HN_ACK_ENOCEAN_DELETEFROMIDTABLE_ACK = 0x98,
		HN_ACK_ENOCEAN_DELETEFROMIDTABLE_NACK = 0x99,
		HN_ACK_ENOCEAN_CLEARPARSETABLE_ACK = 0x9A,
		HN_ACK_ENOCEAN_ADDTOPARSETABLE_ACK = 0x9B,
		HN_ACK_ENOCEAN_ADDTOPARSETABLE_NACK = 0x9C,
		HN_ACK_ENOCEAN_ADDTOPARSETABLE_NACK_FULL = 0x9D,
		HN_ACK_ENOCEAN_DELETEFROMPARSETABLE_ACK = 0x9E,
		HN_ACK_ENOCEAN_DELETEFROMPARSETABLE_NACK = 0x9F,
		
		/// <summary>
		/// The scan codes occupy 0xBD to 0xBF and are declared out of numeric order.
		/// </summary>
		HN_ACKSETSCANPARAMS_ACK = 0xBE,  // Set scan specific parameters was ok
		HN_ACKSETSCANPARAMS_NACK = 0xBF,  // Set scan specific parameters was rejected (invalid input)
		HN_STARTLIGHTCALIBRATION_STARTED = 0xBD,  // Light calibration has been started

		/// <summary>
		/// The sense codes come in ACK/NACK pairs from 0xB3 to 0xB6.
		/// </summary>
		HN_ACKSETSENSEINTERVAL_ACK = 0xB3,
		HN_ACKSETSENSEINTERVAL_NACK = 0xB4,
		HN_ACKSETSENSEBOUNDARIES_ACK = 0xB5,
		HN_ACKSETSENSEBOUNDARIES_NACK = 0xB6,

		/// <summary>
		/// 0xDB lies inside the 0xD_ block above but is declared separately.
		/// </summary>
		HN_ACKSETOVERLOADPARAMS_ACK = 0xDB, // Set Overload parameters

		HN_ACKRADIOBURST_ACK = 0xB1,
	};
}
