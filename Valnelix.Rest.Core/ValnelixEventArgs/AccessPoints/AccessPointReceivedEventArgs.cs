/*
 * Carries an access point as the result of an asynchronous operation, with the error, cancellation
 * flag and user state kept by the base class.
 */
using System;
using System.ComponentModel;
using Valnelix.Rest.Core.DataModel.Configuration.Wifi;

namespace Valnelix.Rest.Core.ValnelixEventArgs.AccessPoints
{
	public class AccessPointReceivedEventArgs : AsyncCompletedEventArgs
	{
		public AccessPoint AccessPoint { get; internal set; }

		/// <summary>
		/// The parameterless form reports no error and no cancellation, and leaves AccessPoint
		/// null.
		/// </summary>
		public AccessPointReceivedEventArgs() : base (null, false, null) { }

		public AccessPointReceivedEventArgs(AccessPoint accessPoint, Exception error = null, bool cancelled = false, object userState = null)
			: base(error, cancelled, userState)
		{
			AccessPoint = accessPoint;
		}
	}
}
