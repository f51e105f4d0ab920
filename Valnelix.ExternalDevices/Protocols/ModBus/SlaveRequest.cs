using System;
using Valnelix.Utils.Conversions;

namespace Valnelix.ExternalDevices.Protocols.ModBus
{
	/// <summary>
	/// The request sent to a ModBus slave device
	/// </summary>
	public class SlaveRequest
	{
		/// <summary>
		/// Gets the bytes of the request
		/// </summary>
		/// <returns></returns>
		public byte[] GetBytes()
		{
			// A request without data has no frame to send, so null is returned rather than an
			// empty or header-only array.
			if (this.Data == null) return null;
			byte[] msg;
			// The frame is address, function, data and, when present, a two-byte checksum; without
			// a checksum the frame is two bytes longer than the data. For example 4 data bytes
			// give 8 bytes with a checksum and 6 without.
			if (this.CheckSum != null)
				msg = new byte[4 + this.Data.Length];
			else
				msg = new byte[2 + this.Data.Length];
			msg[0] = this.Address;
			msg[1] = (byte)this.Function;
			Array.Copy(this.Data, 0, msg, 2, this.Data.Length);
			if (this.CheckSum != null)
			{
				// Only the first two checksum bytes are used, so a checksum array shorter than two
				// bytes throws and any extra bytes are ignored.
				msg[msg.Length - 2] = this.CheckSum[0];
				msg[msg.Length - 1] = this.CheckSum[1];
			}
			return msg;
		}

		#region Properties

		/// <summary>
		/// Gets the custom tag
		/// </summary>
		/// <value>The tag.</value>
		public object Tag { get; set; }

		/// <summary>
		/// Gets or sets the address of the ModBus slave to which the message is sent
		/// </summary>
		/// <value>The address.</value>
		public byte Address { get; set; }

		/// <summary>
		/// Gets or sets the ModBus function to run
		/// </summary>
		/// <value>The function.</value>
		public ModBusFunction Function { get; set; }

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>The data.</value>
        public byte[] Data { get; set; }

        /// <summary>
		/// Gets or sets the check sum
		/// </summary>
		/// <value>The check sum.</value>
		public byte[] CheckSum { get; set; }

        /// <summary>
        /// Gets or sets the setting.
        /// </summary>
        /// <value>The setting.</value>
        public ModBusSettings Setting { get; set; }

		#endregion

		/// <summary>
		/// Returns a System.String that represents the current SlaveRequest
		/// </summary>
		/// <returns>A System.String that represents the current SlaveRequest</returns>
		public override string ToString()
		{
			// Multi-line form for logging; Data and CheckSum are printed as "null" when unset
			// rather than throwing.
			string text = "SlaveRequest {\r\n";

			text += "\tAddress: 0x" + this.Address.ToString("X2") + "\r\n";
			text += "\tFunction: " + this.Function.ToString() + "\r\n";
			text += "\tData: ";
			if (this.Data == null)
				text += "null\r\n";
            else
                text += Valnelix.Utils.Conversions.Conversion.ByteArrayToString(this.Data) + "\r\n";
			
            text += "\tCheckSum: ";
			if (this.CheckSum == null)
				text += "null\r\n";
			else
                text += Valnelix.Utils.Conversions.Conversion.ByteArrayToString(this.CheckSum) + "\r\n";

			text += "}";

			return text;
		}
	}
}
