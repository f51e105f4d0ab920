using System;
using Valnelix.Rest.Core.DataModel.Configuration.Wifi;

namespace Valnelix.Rest.Core.ValnelixEventArgs.AccessPoints
{
	/// <summary>
	/// Plain event data carrying a single access point, with no error or cancellation state.
	/// </summary>
	public class AccessPointEventArgs : EventArgs
	{

		#region Public Properties

		/// <summary>
		/// Gets or sets the access point.
		/// </summary>
		public AccessPoint AccessPoint { get; internal set; }

		#endregion

		#region -- ctor --

		/// <summary>
		/// Initializes a new instance of the <see cref="Valnelix.Rest.Core.ValnelixEventArgs.AccessPoints.AccessPointEventArgs"/> class.
		/// </summary>
		public AccessPointEventArgs() { }

		/// <summary>
		/// Initializes a new instance of the <see cref="Valnelix.Rest.Core.ValnelixEventArgs.AccessPoints.AccessPointEventArgs"/> class.
		/// </summary>
		/// <param name="accessPoint">The access point.</param>
		public AccessPointEventArgs(AccessPoint accessPoint) { AccessPoint = accessPoint; }

		#endregion

	}
}
