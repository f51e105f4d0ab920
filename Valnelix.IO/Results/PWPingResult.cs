/*
 * Result objects for a ping and for a device-type change, whose values are fixed by internal
 * constructors.
 */
using System;

using Valnelix.IO.Network;

namespace Valnelix.IO.Results
{
	#region Commands

	public class PWPingResult : PWCommandResult
	{
		public int TimeMs { get; private set; }
		public int LinkIN { get; private set; }
		public int LinkOut { get; private set; }

		public PWModuleInterface Module { get; private set; }

		/// <summary>
		/// The byte link qualities and the 16-bit time widen to int unchanged, so a time of 65535
		/// stays 65535.
		/// </summary>
		internal PWPingResult(PWModuleInterface pvModule, Byte pvLinkqualityIN, Byte pvLinkqualityOUT, UInt16 pvTimeMs)
		{
			this.Module = pvModule;
			this.LinkIN = pvLinkqualityIN;
			this.LinkOut = pvLinkqualityOUT;
			this.TimeMs = pvTimeMs;
		}
	}

	public class PWCelsiusSetDeviceTypeResult : PWCommandResult
	{
		public PWModuleInterface Module { get; private set; }
		public Valnelix.IO.DataTypes.PWDeviceType DeviceType { get; private set; }
		public Boolean IsForced { get; private set; }

		/// <summary>
		/// Records the module, the device type and whether the change was forced.
		/// </summary>
		internal PWCelsiusSetDeviceTypeResult(PWModuleInterface pvModule, Valnelix.IO.DataTypes.PWDeviceType pvDeviceType, Boolean pvIsForced)
		{
			this.Module = pvModule;
			this.DeviceType = pvDeviceType;
			this.IsForced = pvIsForced;
		}
	}
	#endregion
}
