using System;

namespace Valnelix.ExternalDevices.Protocols.MeterBus
{
	/// <summary>
	/// Represents the status flags reported by a meter
	/// </summary>
	public class StatusFlags
	{
        /// <summary>
        /// Gets or sets the raw data.
        /// </summary>
        /// <value>The raw data.</value>
        public byte[] RawData { get; set; }

		#region Properties

		/// <summary>
		/// Gets a value indicating whether this instance has a CRC error.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance has a CRC error; otherwise, <c>false</c>.
		/// </value>
		public bool EepromCrcError
		{
			// All flags read fixed bit positions in RawData, which the constructors always size to
			// 8 bytes, so these getters only throw if RawData is later replaced with a shorter
			// array.
			get { return ((this.RawData[0] & 0x01) == 0x01); }
		}

		/// <summary>
		/// Gets a value indicating whether this instance has a hardware error.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance has a hardware error; otherwise, <c>false</c>.
		/// </value>
		public bool HardwareError
		{
			get { return ((this.RawData[0] & 0x02) == 0x02); }
		}

		/// <summary>
		/// Gets a value indicating whether [date not set].
		/// </summary>
		/// <value><c>true</c> if [date not set]; otherwise, <c>false</c>.</value>
		public bool DateNotSet
		{
			get { return ((this.RawData[0] & 0x04) == 0x04); }
		}

		/// <summary>
		/// Gets a value indicating whether [time not set].
		/// </summary>
		/// <value><c>true</c> if [time not set]; otherwise, <c>false</c>.</value>
		public bool TimeNotSet
		{
			get { return ((this.RawData[0] & 0x08) == 0x08); }
		}

		/// <summary>
		/// Gets a value indicating whether this instance has a two element meter.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance has a two element meter; otherwise, <c>false</c>.
		/// </value>
		public bool TwoElementMeter
		{
			get { return ((this.RawData[0] & 0x10) == 0x10); }
		}

		/// <summary>
		/// Gets a value indicating whether this instance has a 1-phase meter.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance has a 1-phase meter; otherwise, <c>false</c>.
		/// </value>
		public bool SinglePhaseMeter
		{
			get { return ((this.RawData[0] & 0x20) == 0x20); }
		}

		/// <summary>
		/// Gets a value indicating whether this instance has active energy.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance has active energy; otherwise, <c>false</c>.
		/// </value>
		public bool ActiveEnergy
		{
			get { return ((this.RawData[0] & 0x40) == 0x40); }
		}

		/// <summary>
		/// Gets a value indicating whether this instance has reactive energy.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance has reactive energy; otherwise, <c>false</c>.
		/// </value>
		public bool ReactiveEnergy
		{
			get { return ((this.RawData[0] & 0x80) == 0x80); }
		}

        /// <summary>
        /// Gets a value indicating whether the first voltage is missing.
        /// </summary>
        /// <value><c>true</c> if the first voltage is missing; otherwise, <c>false</c>.</value>
        public bool U1Missing
        {
            // Byte 1 carries the missing-voltage flags in its three low bits, one per voltage.
            get { return ((this.RawData[1] & 0x01) == 0x01); }
        }

        /// <summary>
        /// Gets a value indicating whether the second voltage is missing.
        /// </summary>
        /// <value><c>true</c> if the second voltage is missing; otherwise, <c>false</c>.</value>
        public bool U2Missing
        {
            get { return ((this.RawData[1] & 0x02) == 0x02); }
        }

        /// <summary>
        /// Gets a value indicating whether the third voltage is missing.
        /// </summary>
        /// <value><c>true</c> if the third voltage is missing; otherwise, <c>false</c>.</value>
        public bool U3Missing
        {
            get { return ((this.RawData[1] & 0x04) == 0x04); }
        }
		
		/// <summary>
		/// Gets a value indicating whether [has negative power in element 1].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [has negative power in element 1]; otherwise, <c>false</c>.
		/// </value>
		public bool NegativePowerElement1
		{
			// The negative power flags span two bytes: element 1 is the top bit of byte 3, and
			// elements 2, 3 and the total are the low bits of byte 4.
			get { return ((this.RawData[3] & 0x80) == 0x80); }
		}

		/// <summary>
		/// Gets a value indicating whether [has negative power in element 2].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [has negative power in element 2]; otherwise, <c>false</c>.
		/// </value>
		public bool NegativePowerElement2
		{
			get { return ((this.RawData[4] & 0x01) == 0x01); }
		}

		/// <summary>
		/// Gets a value indicating whether [has negative power in element 3].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [has negative power in element 3]; otherwise, <c>false</c>.
		/// </value>
		public bool NegativePowerElement3
		{
			get { return ((this.RawData[4] & 0x02) == 0x02); }
		}

		/// <summary>
		/// Gets a value indicating whether [has negative power total].
		/// </summary>
		/// <value><c>true</c> if [has negative power total]; otherwise, <c>false</c>.</value>
		public bool NegativePowerTotal
		{
			get { return ((this.RawData[4] & 0x04) == 0x04); }
		}

		/// <summary>
		/// Gets a value indicating whether [has this phase connected to the neutral earth or neutral phase].
		/// </summary>
		/// <value><c>true</c> if [has this phase connected to the neutral earth or neutral phase]; otherwise, <c>false</c>.</value>
		public bool PhaseConnectedToNeutral
		{
            // Bit 0x08 of byte 4 is skipped; the neutral flag is bit 0x10.
            get { return ((this.RawData[4] & 0x10) == 0x10); }
		}

		/// <summary>
		/// Gets a value indicating whether [has primary load profile energy values].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [has primary load profile energy values]; otherwise, <c>false</c>.
		/// </value>
		public bool PrimaryLoadProfileEnergyValues
		{
            // Only bits 0x10 and 0x20 of byte 5 are read; bytes 2, 6 and 7 are kept in RawData but
            // no property decodes them.
            get { return ((this.RawData[5] & 0x10) == 0x10); }
		}

		/// <summary>
		/// Gets a value indicating whether [has primary instrumentation and maximum demand values].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [has primary instrumentation and maximum demand values]; otherwise, <c>false</c>.
		/// </value>
		public bool PrimaryInstrumentationAndMaximumDemandValues
		{
            get { return ((this.RawData[5] & 0x20) == 0x20); }
		}

		#endregion

        /// <summary>
		/// Initializes a new instance of the <see cref="StatusFlags"/> class.
		/// </summary>
		public StatusFlags()
		{
            // With no input every flag reads false because all 8 bytes are zero.
            this.RawData = new byte[8];
		}

        /// <summary>
		/// Initializes a new instance of the <see cref="StatusFlags"/> class.
		/// </summary>
		public StatusFlags(byte[] data)
		{
            // The buffer is always 8 bytes so every getter can index up to byte 5 safely. Longer
            // input is cut to its first 8 bytes, and shorter input leaves the remaining bytes
            // zero, so a 3-byte input reads false for all flags in bytes 3 to 5. A null input
            // throws.
            this.RawData = new byte[8];
            if (data.Length > 8)
                Array.Copy(data, this.RawData, 8);
            else if(data.Length <= 8)
			    Array.Copy(data, this.RawData, data.Length);
		}

		/// <summary>
		/// Returns a System.String that represents the current StatusFlags
		/// </summary>
		/// <returns>A System.String that represents the current StatusFlags</returns>
		public override string ToString()
		{
			// The text starts with a line break so it can be appended after other log text.
			string text = "\r\nStatusFlags {\r\n";

			text += "\tEepromCrcError: " + this.EepromCrcError.ToString() + ",\r\n";
			text += "\tHardwareError: " + this.HardwareError.ToString() + ",\r\n";
			text += "\tDateNotSet: " + this.DateNotSet.ToString() + ",\r\n";
			text += "\tTimeNotSet: " + this.TimeNotSet.ToString() + ",\r\n";
            text += "\tTwoElementMeter: " + this.TwoElementMeter.ToString() + ",\r\n";
            text += "\tSinglePhaseMeter: " + this.SinglePhaseMeter.ToString() + ",\r\n";
            text += "\tActiveEnergy: " + this.ActiveEnergy.ToString() + ",\r\n";
			text += "\tReactiveEnergy: " + this.ReactiveEnergy.ToString() + ",\r\n";
            text += "\tU1Missing: " + this.U1Missing.ToString() + ",\r\n";
            text += "\tU2Missing: " + this.U2Missing.ToString() + ",\r\n";
            text += "\tU3Missing: " + this.U3Missing.ToString() + ",\r\n";
            text += "\tNegativePowerElement1: " + this.NegativePowerElement1.ToString() + ",\r\n";
			text += "\tNegativePowerElement2: " + this.NegativePowerElement2.ToString() + ",\r\n";
			text += "\tNegativePowerElement3: " + this.NegativePowerElement3.ToString() + ",\r\n";
			text += "\tNegativePowerTotal: " + this.NegativePowerTotal.ToString() + ",\r\n";
			text += "\tPhaseConnectedToNeutral: " + this.PhaseConnectedToNeutral.ToString() + ",\r\n";
			text += "\tPrimaryLoadProfileEnergyValues: " + this.PrimaryLoadProfileEnergyValues.ToString() + ",\r\n";
			text += "\tPrimaryInstrumentationAndMaximumDemandValues: " + this.PrimaryInstrumentationAndMaximumDemandValues.ToString() + "\r\n";
			text += "}";

			return text;
		}
	}
}
