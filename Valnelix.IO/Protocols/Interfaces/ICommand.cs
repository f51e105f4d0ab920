/*
 * Base command contract, under which every command exposes its PWSimpleVersion.
 */
using System;

namespace Valnelix.IO.Protocols.Interfaces
{
	interface ICommand
	{
		DataTypes.PWSimpleVersion Version { get; }
	}
}
