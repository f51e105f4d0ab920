using System;
using System.Collections.Generic;
using Valnelix.IO.DataTypes;

namespace Valnelix.IO.Data
{
	/// <summary>
	/// Valnelix modules Data structure class. Contains some base properties for all known modules.
	/// </summary>
	public class PWModuleData
	{
		/// <summary>
		/// The MAC address / UID of this module instance
		/// </summary>
		public ulong MacId
		{
			get;
			set;
		}

		/// <summary>
		///  The Command Group Version of this module instance.
		/// </summary>
		public PWSimpleVersion CommandGroupVersion
		{
			get;
			set;
		}

		/// <summary>
		///  General properties name and value list. Use this list to store special module type and version properties.
		/// </summary>
		public Dictionary<string,object> Properties
		{
			get { return _props; }
		}
		/// <summary>
		/// The dictionary is created along with the instance and has no setter, so Properties is
		/// never null and callers change its contents rather than replacing it.
		/// </summary>
		private Dictionary<string,object> _props = new Dictionary<string,object>();

		/// <summary>
		/// Protocol Features Bitmask
		/// </summary>
		public PWFeatureSet SupportedFeatures
		{
			get;
			set;
		}

		/// <summary>
		/// The Parent or Network MAC address / UID of this module instance
		/// </summary>
		public ulong NetworkMacId
		{
			// For a network, this is the parent or network MAC, which is separate from the
			// module's own MacId.
			get;
			set;
		}
	}
}
