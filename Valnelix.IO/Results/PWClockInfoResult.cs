/*
 * Holds a module's MAC, its clock info and a schedule checksum, and can test a 672-entry watt
 * schedule against that checksum. CheckCRC finds the module's calibration across all networks and
 * converts each entry to a calibrated pulse count. It then compares the CRC of that array with
 * ScheduleCRC as hex strings.
 */
using System;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Utilities;
using Valnelix.IO.Network;
using Valnelix.IO.DataTypes.MSPBootload;
using Valnelix.IO.Exceptions;
using System.IO;

namespace Valnelix.IO.Results
{
public class PWClockInfoResult : PWCommandResult
{
	public PWClockInfo ClockInfo { get; private set; }
	public UInt16 ScheduleCRC { get; private set; }
	public UInt64 MacId { get; private set; }

	public Boolean CheckCRC(Int32[] schedule)
	{
		if (schedule.Length != 672)
		{
			return false;
		}
		
		Int32[] schedpuls = new Int32[672];
		PWNRInterface calibrationInterface = null;
		PWModuleInterface module = null;
		// The first network holding a module with this MAC whose Specialized is a PWNRInterface
		// supplies the calibration. No match throws IOException; a match with no calibration
		// throws PWCalibrationNullException.
		foreach (PWNetworkInterface networkInterface in PWNetworks.Instance.NetworkList)
		{
			module = networkInterface.GetModuleByMacId(this.MacId);
			if (module != null && module.Specialized != null && module.Specialized is PWNRInterface)
			{
				calibrationInterface = (PWNRInterface)module.Specialized;
				break;
			}
		}
		if (calibrationInterface == null)
		{
			throw new IOException("Module not found");
		}
		if (calibrationInterface.Calibration == null)
		{
			throw new PWCalibrationNullException();
		}
		
		for (Int32 index = 0; index < schedule.Length; index++)
		{
			if (schedule[index] == 0)
			{
				schedpuls[index] = 0;
			}
			else if (schedule[index] == -1)
			{
				schedpuls[index] = -1;
			}
			else
			{
				// Entries of 0 and -1 are copied unchanged. Any other watt value becomes corrected
				// pulses per second and is then uncorrected with the module's calibration: a pulse
				// base of 100 stays 100 at index 4 and becomes 101 at index 5.
				Double pulses = CalcPulses.WattToCorrectedPulses(schedule[index], PowerConsumptionTimeSpan.OneSecond);

				UInt16 pulseBase = (UInt16)CalcPulses.UncorrectPulses(
					pulses,
					PowerConsumptionTimeSpan.OneSecond,
					PowerConsumptionTimeSpan.OneSecond,
					calibrationInterface.Calibration.OffsetNoise,
					calibrationInterface.Calibration.OffsetTotal,
					calibrationInterface.Calibration.GainA,
					calibrationInterface.Calibration.GainB);

				// Add "Low" or "High"
				schedpuls[index] = pulseBase + (index & 0x01);
			}
		} // for

		return PWHexEncoding.UInt16ToHexString(this.ScheduleCRC) == CRC16.GetCRC16String(schedpuls);
	}

	internal PWClockInfoResult(UInt64 pvModuleMac, PWClockInfo pvClockInfo, UInt16 pvScheduleCheckSum)
	{
		this.MacId = pvModuleMac;
		this.ClockInfo = pvClockInfo;
		this.ScheduleCRC = pvScheduleCheckSum;
	}
	/// <summary>
	/// ScheduleCRC stays 0 with this constructor.
	/// </summary>
	internal PWClockInfoResult(UInt64 pvModuleMac, PWClockInfo pvClockInfo)
	{
		this.MacId = pvModuleMac;
		this.ClockInfo = pvClockInfo;
	}
}
}
