using System;
using Valnelix.IO.Network;

namespace Valnelix.IO.DataTypes
{
    #region Class PWBasicModuleHz

    /// <summary>
    /// Each value equals its mains frequency in hertz, so casting to int gives 50 or 60. Unknown is
    /// 0, so an unset field reads as Unknown.
    /// </summary>
    public enum PWBasicModuleHz : int
    {
        Unknown = 0,
        Hz50 = 50,
        Hz60 = 60
    }
    #endregion

    #region Class PWDeviceType

    /// <summary>
    /// Byte-backed, so a received byte maps directly. Any byte above 0x02 casts to an unnamed
    /// value.
    /// </summary>
    public enum PWDeviceType : byte
    {
        Router = (byte)0x00,
        Sleepy_End_Device = (byte)0x01,
        Unknown = (byte)0x02
    }
    #endregion

    /// <summary>
    /// A struct, so assigning it or passing it copies every field. After editing an entry taken
    /// from a list, write it back, or the change is lost.
    /// </summary>
    public struct PWEnOceanParseTableEntry
    {
        public byte Index;
        public uint EnOceanId;
        public byte ExpectedData;
        public byte DataMask;
        public byte ExpectedStatus;
        public byte StatusMask;
        public byte Delay;
        public byte PortId;
        public bool BroadcastStatus;
    }

    #region Class PWFeatureSet

    /// <summary>
    /// Backed by ulong, which leaves room for 64 independent feature bits.
    /// </summary>
    [Flags]
    public enum PWFeatureSet : ulong
    {
        None = 0,
        BidirectionalMetering = 1ul << 0
    }
    #endregion

    #region Class PWInitialModuleStateType

    public enum PWInitialRelaisStateType : byte
    {
        Off_Open = (byte)0x00,
        On_Closed = (byte)0x01,
        Last_Known = (byte)0x02
    }
    #endregion

    #region Class PWMessageType
    /// <summary>
    /// Values 0 to 5 cover IO and host messages, 6 to 11 are the Debug kinds, and 12 is a lost
    /// connection.
    /// </summary>
    public enum PWMessageType : int
    {
        IOFatalException    = 0,
        IOException         = 1,
        IOWarning           = 2,
        IOMessage           = 3,
        HostDataException   = 4,
        HostException       = 5,
        DebugRawDataIn      = 6,
        DebugRawDataOut     = 7,
        DebugRequestStateChange = 8,
        DebugRequestStateTTL = 9,
        DebugCommandDetailIn = 10,
        DebugCommandDetailOut = 11,
        /// <summary>
        /// The connection to the stick was lost; the network can no longer send.
        /// </summary>
        IOAborted = 12
    }
    #endregion

    #region Class PWModuleType
    /// <summary>
    /// Negative values mark unknown kinds. Values 12 to 99 have no name, and ThirdParty stands
    /// apart at 100.
    /// </summary>
    public enum PWModuleType : int
    {
        SerialUnknown       = -3,
        SEDUnknown          = -2,
        Unknown             = -1,
        MC                  = 0,
        NC                  = 1,
        NR                  = 2,
        SEDSwitch           = 3,
        NRSwitch            = 4,
        SEDSense            = 5,
        SEDScan             = 6,
        CelsiusSED          = 7,
        CelsiusNR           = 8,
        StealthZE           = 9,
        MSPBootload         = 10,
        Star                = 11,
        ThirdParty          = 100
    }
    #endregion

	#region Class PWOwnershipKey

	/// <summary>
	/// Implicit values: New is 0 and Existing is 1, so default(PWOwnershipKey) is New.
	/// </summary>
	public enum PWOwnershipKey : int
	{
		New,
		Existing
	}

    #endregion

    #region Class PWPortMask

    /// <summary>
    /// Port n is bit n-1; for example, Port1 | Port3 = 0x5. All 64 bits are in use, and Port64 (1ul
    /// &lt;&lt; 63) becomes negative if cast to long.
    /// </summary>
    [Flags]
    public enum PWPortMask : ulong
    {
        None        = 0,
        Port1       = 1ul << 0,
        Port2       = 1ul << 1,
        Port3       = 1ul << 2,
        Port4       = 1ul << 3,
        Port5       = 1ul << 4,
        Port6       = 1ul << 5,
        Port7       = 1ul << 6,
        Port8       = 1ul << 7,
        Port9       = 1ul << 8,
        Port10      = 1ul << 9,
        Port11      = 1ul << 10,
        Port12      = 1ul << 11,
        Port13      = 1ul << 12,
        Port14      = 1ul << 13,
        Port15      = 1ul << 14,
        Port16      = 1ul << 15,
        Port17      = 1ul << 16,
        Port18      = 1ul << 17,
        Port19      = 1ul << 18,
        Port20      = 1ul << 19,
        Port21      = 1ul << 20,
        Port22      = 1ul << 21,
        Port23      = 1ul << 22,
        Port24      = 1ul << 23,
        Port25      = 1ul << 24,
        Port26      = 1ul << 25,
        Port27      = 1ul << 26,
        Port28      = 1ul << 27,
        Port29      = 1ul << 28,
        Port30      = 1ul << 29,
        Port31      = 1ul << 30,
        Port32      = 1ul << 31,
        Port33      = 1ul << 32,
        Port34      = 1ul << 33,
        Port35      = 1ul << 34,
        Port36      = 1ul << 35,
        Port37      = 1ul << 36,
        Port38      = 1ul << 37,
        Port39      = 1ul << 38,
        Port40      = 1ul << 39,
        Port41      = 1ul << 40,
		Port42      = 1ul << 41,
		Port43      = 1ul << 42,
		Port44      = 1ul << 43,
		Port45      = 1ul << 44,
		Port46      = 1ul << 45,
		Port47      = 1ul << 46,
		Port48      = 1ul << 47,
		Port49      = 1ul << 48,
		Port50      = 1ul << 49,
		Port51      = 1ul << 50,
		Port52      = 1ul << 51,
        Port53      = 1ul << 52,
		Port54      = 1ul << 53,
		Port55      = 1ul << 54,
		Port56      = 1ul << 55,
		Port57      = 1ul << 56,
		Port58      = 1ul << 57,
		Port59      = 1ul << 58,
		Port60      = 1ul << 59,
		Port61      = 1ul << 60,
		Port62      = 1ul << 61,
		Port63      = 1ul << 62,
		Port64      = 1ul << 63
    }
    #endregion

    #region Class PWRequestPriority

    /// <summary>
    /// Only Default and Immediately have explicit values. The rest count up (High 1, Normal 2, Low
    /// 3, DoNotCare 4), so reordering members changes their numbers.
    /// </summary>
    public enum PWRequestPriority : int
    {
        /// <summary>
        /// Current task will be executed instead of that's standard PWRequestPriority
        /// </summary>
		Default      = -1,
        /// <summary>
        /// Current task will be executed immediately.
        /// </summary>
        Immediately  =  0,
        /// <summary>
        /// Current task will be executed before tasks with lower PWRequestPriority and when there's no waiting task with
        /// PWRequestPriority Current.
        /// </summary>
        High,
        /// <summary>
        /// Current task will be executed before tasks with lower PWRequestPriority.
        /// </summary>
        Normal,
        /// <summary>
        /// Current task will be shifted to PWRequestPriority High after an arbitrary time
        /// </summary>
        Low,
        /// <summary>
        /// Current task will be executed when the queue empties. Do NEVER use when emptying of queue is NOT possible!
        /// </summary>
        DoNotCare,
    }
    #endregion

    #region Class PWCommandState

    /// <summary>
    /// Every member has an explicit value, so reordering the declarations keeps each state's
    /// number.
    /// </summary>
    public enum PWCommandState : int
    {
        /// <summary>
        /// The task is being initialized and setup in the PWController
        /// </summary>
        Init = 0,
        ErrorQueuing = 1,
        /// <summary>
        /// This task is created and put into the SendQueue since it contain a sendable task.
        /// </summary>
        Queued = 2,
        /// <summary>
        /// This task is being sent to the MotherCircle
        /// </summary>
        Sending = 3,
        /// <summary>
        /// Unfiltered data has been received and parsed. and is waiting for the ACK since only then the device should respond.
        /// </summary>
        WaitingResponse = 4,
        Success = 5,
        Timeout = 6,
        Error = 7,
        Canceled = 8
    }
    #endregion

    #region Class PWWakeupReason

    /// <summary>
    /// No member has value 4, so a received 4 casts to an unnamed value.
    /// </summary>
    public enum PWWakeupReason : int
    {
        Maintenance = 0,
        JoinNetwork = 1,
        RejoinNetwork = 2,
        Normal = 3,
        WakeupButton = 5
    }
    #endregion

    #region Class PWSendingMode

    public enum PWSendingMode : int
    {
        /// <summary>
        /// Read sends  responses which are received for this button to this button instead of in parallel
        /// </summary>
        Serial = 0,
        /// <summary>
        /// Read sends responses simultanious when send to multiple devices with one BTN
        /// </summary>
        Parallel = 1
    }
    #endregion
}
