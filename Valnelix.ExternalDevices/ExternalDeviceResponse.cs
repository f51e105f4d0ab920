using System;
using Valnelix.Utils.Conversions;

namespace Valnelix.ExternalDevices
{
	/// <summary>
	/// Response class.
	/// </summary>
	public class ExternalDeviceResponse
	{
        /// <summary>
        /// Gets or sets the address.
        /// </summary>
        /// <value>The address.</value>
        public byte Address { get; set; }

        /// <summary>
        /// Gets the type of the data.
        /// </summary>
        /// <value>The type of the data.</value>
        public DataType DataType { get; internal set; }

        /// <summary>
        /// Gets the type of the direction.
        /// </summary>
        /// <value>The type of the direction.</value>
        public DirectionType DirectionType { get; internal set; }

        /// <summary>
        /// Gets the type of the line.
        /// </summary>
        /// <value>The type of the line.</value>
        public LineType LineType { get; internal set; }

        /// <summary>
        /// Gets or sets the model.
        /// </summary>
        /// <value>The model.</value>
        public string Model { get; set; }

        /// <summary>
        /// Gets the tag.
        /// </summary>
        /// <value>The tag.</value>
        public object Tag { get; internal set;}

        /// <summary>
        /// Gets or sets the tariff type.
        /// </summary>
        public TariffType TariffType { get; set; }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>The value.</value>
        public object Value { get; internal set; }

		/// <summary>
		/// Returns a System.String that represents the current ExternalDeviceResponse
		/// </summary>
		/// <returns>
		/// A System.String that represents the current ExternalDeviceResponse
		/// </returns>
		public override string ToString()
		{
			string text = "ExternalDeviceResponse {\r\n";

            text += "\tAddress: 0x" + this.Address.ToString("X2") + "\r\n";
            text += "\tDataType: " + this.DataType.ToString() + "\r\n";
            // The direction is formatted by ExternalDeviceUtil rather than the enum name. LineType
            // and TariffType are not included in this text.
            text += "\tDirectionType: " + ExternalDeviceUtil.ParseDirectionType(this.DirectionType) + "\r\n";
		    text += "\tModel: " + this.Model + "\r\n";
		    text += "\tTag: ";
				if (this.Tag == null) 
					text += "null\r\n";
				else
					text += this.Tag.ToString() + "\r\n";
            text += "\tValue: ";
                if (this.Value == null)
                    text += "null\r\n";
                else
                    text += this.Value.ToString() + "\r\n";
			text += "}";

			return text;
		}
	}
}
