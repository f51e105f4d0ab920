using System;
using Valnelix.IO.DataTypes;

namespace Valnelix.IO.Results
{
    public class PWStarStackStatusReportResult : PWStackStatusResult
    {
        public PWStarStackStatusReportResult.StackStatusEnum StackStatus { get; private set; }

        internal PWStarStackStatusReportResult(UInt64 pvMC_MACID, PWStarStackStatusReportResult.StackStatusEnum pvStackStatus, UInt64 pvExtPanID, UInt16 pvPanId)
            : base(new PWComplexVersion(2,0,2,0), pvMC_MACID, pvStackStatus == StackStatusEnum.EMBER_NETWORK_UP, pvExtPanID, pvPanId)
        {
            StackStatus = pvStackStatus;
        }

        /// <summary>
        /// Stored as a byte. Every code other than EMBER_NETWORK_UP, including ones not listed
        /// here, makes the base class report the stack as down.
        /// </summary>
        public enum StackStatusEnum : byte
        {
            EMBER_NETWORK_UP = 0x90,
            EMBER_NETWORK_DOWN = 0x91,

            EMBER_JOIN_FAILED = 0x94,
            EMBER_MOVE_FAILED = 0x96,
            EMBER_CANNOT_JOIN_AS_ROUTER = 0x98,

            EMBER_NODE_ID_CHANGED = 0x99,
            EMBER_PAN_ID_CHANGED = 0x9A,
            EMBER_CHANNEL_CHANGED = 0x9B,

            EMBER_NO_BEACONS = 0xAB,
            EMBER_RECEIVED_KEY_IN_THE_CLEAR = 0xAC,
            EMBER_NO_NETWORK_KEY_RECEIVED = 0xAD,
            EMBER_NO_LINK_KEY_RECEIVED = 0xAE,
            EMBER_PRECONFIGURED_KEY_REQUIRED = 0xAF
        }
    }
}
