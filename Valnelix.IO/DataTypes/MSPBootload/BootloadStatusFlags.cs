/*
 * Byte flags for bootload progress; each member is its own bit, so several can be set at once.
 */
using System;

namespace Valnelix.IO.DataTypes.MSPBootload
{
    [Flags]
	public enum BootloadStatusFlags : byte
	{
		ReceptionInitialized = 1 << 0,
		MSP_ReceivingImage   = 1 << 1,
		ImageComplete        = 1 << 2,
		ProgrammingBusy      = 1 << 3,
		ProgramSuccess       = 1 << 4,
		ProgramError         = 1 << 5
	};
}
