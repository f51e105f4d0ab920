/*
 * Carries the MAC id of a broadcast group together with a map from port mask to byte value. Only
 * code inside the library can construct it, and both properties are read-only to consumers.
 */
using System;
using System.Collections.Generic;

namespace Valnelix.IO.DataTypes.EventArguments
{
	public class PWBroadcastGroupSwitchEventArgs : EventArgs
	{
		/// <summary>
		/// The macid of the group
		/// </summary>
		public UInt64 GroupMac { get; private set; }

		public Dictionary<PWPortMask, Byte> Values { get; private set; }

		internal PWBroadcastGroupSwitchEventArgs(UInt64 pvGroupMac, Dictionary<PWPortMask, Byte> pvValues)
		{
			GroupMac = pvGroupMac;
			Values = pvValues;
		}
	}
}
