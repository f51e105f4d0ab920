using System;
using Valnelix.IO.DataTypes;

namespace Valnelix.IO.Data
{
	/// <summary>
	/// Valnelix networks Data structure class. Contains some base properties for all known networks.
	/// </summary>
	public class PWNetworkData:PWModuleData
	{
		/// <summary>
		/// The Stick's Protocol Base Version
		/// </summary>
		public PWSimpleVersion BaseVersion
		{
			// This base protocol version belongs to the stick and is separate from the inherited
			// CommandGroupVersion.
			get;
			set;
		}

		/// <summary>
		/// The Sending Mode saved in the potential execution queue
		/// </summary>
		public PWSendingMode SendingMode
		{
			get;
			set;
		}
	}
}
