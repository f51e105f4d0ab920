/*
 * Carries a single module, set by an internal constructor and read-only afterwards, to event
 * handlers.
 */
using System;
using Valnelix.IO.Network;
using Valnelix.IO.Results;

namespace Valnelix.IO.DataTypes.EventArguments
{
public class PWModuleJoinedNetworkEventArgs : EventArgs
{
	public PWModuleInterface Module { get; private set; }

	internal PWModuleJoinedNetworkEventArgs(PWModuleInterface pvModule)
	{
		this.Module = pvModule;
	}
}
}
