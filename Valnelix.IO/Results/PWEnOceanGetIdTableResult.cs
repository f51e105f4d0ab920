/*
 * Pairs a module with its list of 32-bit IDs. The list is stored by reference, so later changes to
 * it show here.
 */
using System.Collections.Generic;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Results
{
	public class PWEnOceanGetIdTableResult : PWCommandResult
	{
		public List<uint> IdTable { get; private set; }
		public PWModuleInterface Module { get; private set; }

		internal PWEnOceanGetIdTableResult(PWModuleInterface pvModule, List<uint> pvIdTable)
		{
			Module = pvModule;
			IdTable = pvIdTable;
		}
	}
}
