/*
 * Completion data for an asynchronous operation that yields one License, added to the error,
 * cancelled flag and user state of AsyncCompletedEventArgs.
 */
using System;
using System.ComponentModel;
using Valnelix.Rest.Core.DataModel.DirectObjects.Licenses;
using License = Valnelix.Rest.Core.DataModel.DirectObjects.Licenses.License;

namespace Valnelix.Rest.Core.ValnelixEventArgs.Licenses
{
	public class LicenseReceivedEventArgs : AsyncCompletedEventArgs
	{
		public License License { get; internal set; }

		/// <summary>
		/// The default instance reports no error, no cancellation and no user state, and License
		/// stays null.
		/// </summary>
		public LicenseReceivedEventArgs() : base(null, false, null)
		{
		}

		public LicenseReceivedEventArgs(License license, Exception error = null, bool cancelled = false, object userState = null) : base(error, cancelled, userState)
		{
			License = license;
		}
	}
}
