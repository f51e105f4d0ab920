/*
 * Completion data for an asynchronous operation that yields one Module, added to the error,
 * cancelled flag and user state of AsyncCompletedEventArgs.
 */
using System;
using System.ComponentModel;
using Valnelix.Rest.Core.DataModel.DirectObjects.Modules;

namespace Valnelix.Rest.Core.ValnelixEventArgs.Modules
{
	public class ModuleReceivedEventArgs : AsyncCompletedEventArgs
	{
		public Module Module { get; internal set; }

		public ModuleReceivedEventArgs() : base(null, false, null)
		{
		}

		public ModuleReceivedEventArgs(Module module, Exception error = null, bool cancelled = false, object userState = null) : base(error, cancelled, userState)
		{
			Module = module;
		}
	}
}
