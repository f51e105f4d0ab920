/*
 * Turns a generic log flash entry into a Celsius one. An 8-character data field is split by the
 * command factory into a UInt16, an SByte and a Byte. The UInt16 is further split into a 6-bit
 * interval and a 10-bit setpoint. Null, empty or wrong-length entries yield null.
 */
using System;
using Valnelix.IO.Commands;
using Valnelix.IO.DataTypes;

namespace Valnelix.IO.Results.Flash
{
	public class PWCelsiusLogDataResult : PWAbstractReadLogResult<PWCelsiusLogDataFlashEntry>
	{
		protected override PWCelsiusLogDataFlashEntry ParseContent(PWLogDataFlashEntry pvEntry)
		{
			if(pvEntry != null && !String.IsNullOrEmpty(pvEntry.Data) && pvEntry.Data.Length == 8)
			{
				Object[] lvValues = { (UInt16)0, (SByte)0, (Byte)0 };
				lvValues = PWCommandFactory.Instance.ParseData(pvEntry.Data, lvValues);
				// For a raw value of 0xFC01, 0xFC01 >> 10 = 63 and 0xFC01 & 0x3FF = 1. The shift
				// leaves at most 63, so the Byte cast loses nothing.
				Byte lvIntervalTime = (Byte)((UInt16)lvValues[0] >> 10); //Get the 6 most significant values of the 4 bytes data section
				UInt16 lvTemperatureSetpoint = (UInt16)((UInt16)lvValues[0] & 0x3FF); // Get the 10 least significant values of the 4 byte data section
				SByte lvDifferenceTo50 = (SByte)lvValues[1];
				Byte lvValvePosition = (Byte)lvValues[2];

				return new PWCelsiusLogDataFlashEntry(pvEntry.Module, pvEntry.FlashAddress, pvEntry.Data, pvEntry.YearMonthMinute, pvEntry.PreEswR07,
														lvIntervalTime, lvTemperatureSetpoint, lvDifferenceTo50, lvValvePosition);
			}
			return null;
		}
	}
}
