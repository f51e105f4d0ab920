/*
 * Event data carrying a module collection that only this assembly can replace after construction.
 */
using System;
using Valnelix.Rest.Core.DataModel.DirectObjects.Modules;

namespace Valnelix.Rest.Core.ValnelixEventArgs.Modules
{
	public class ModulesEventArgs : EventArgs
	{
		public ModuleCollection Modules { get; internal set; }

		public ModulesEventArgs()
		{
		}

		public ModulesEventArgs(ModuleCollection modules)
		{
			Modules = modules;
		}
	}
}
