namespace Valnelix.ExternalDevices.Protocols.MeterBus
{
	/// <summary>
	/// Represents the status of the meter
	/// </summary>
	public class MeterStatus
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MeterStatus"/> class.
		/// </summary>
		public MeterStatus() 
		{ 
            // Zero clears every status flag, so a default status reports no busy state and no
            // errors.
            this.RawData = 0x00;
		}

        /// <summary>
		/// Initializes a new instance of the <see cref="MeterStatus"/> class.
		/// </summary>
        public MeterStatus(byte status) 
		{
            this.RawData = status;
		}

        /// <summary>
        /// Gets the raw data.
        /// </summary>
        /// <value>The raw data.</value>
        public byte RawData { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether the meter is busy.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if the meter is busy; otherwise, <c>false</c>.
        /// </value>
        public bool IsBusy
        {
            // Each property tests one bit of the single status byte, from 0x01 for busy up to 0x20
            // for an installation error. Bits 0x40 and 0x80 are kept in RawData but not decoded.
            get { return ((this.RawData & 0x01) != 0); }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has an internal error.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance has an internal error; otherwise, <c>false</c>.
        /// </value>
        public bool HasInternalError
        {
            get { return ((this.RawData & 0x02) != 0); }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has low power.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance has low power; otherwise, <c>false</c>.
        /// </value>
        public bool HasLowPower
        {
            get { return ((this.RawData & 0x04) != 0); }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has a permanent error.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance has a permanent error; otherwise, <c>false</c>.
        /// </value>
        public bool HasPermanentError
        {
            get { return ((this.RawData & 0x08) != 0); }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has a temporary error.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance has a temporary error; otherwise, <c>false</c>.
        /// </value>
        public bool HasTemporaryError
        {
            get { return ((this.RawData & 0x10) != 0); }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has an installation error.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance has an installation error; otherwise, <c>false</c>.
        /// </value>
        public bool HasInstallationError
        {
            get { return ((this.RawData & 0x20) != 0); }
        }
    }
}
