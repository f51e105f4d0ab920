/*
 * Result of reading EnOcean parse table entries, pairing the module it came from with the entries;
 * the constructor stores the passed list reference itself rather than a copy.
 */
using System.Collections.Generic;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;

namespace Valnelix.IO.Results
{
    public class PWEnOceanGetParseTableEntriesResult : PWCommandResult
    {

        public List<PWEnOceanParseTableEntry> ParseTableEntries { get; private set; }
        public PWModuleInterface Module { get; private set; }

        internal PWEnOceanGetParseTableEntriesResult(PWModuleInterface pvModule, List<PWEnOceanParseTableEntry> pvParseTableEntries)
        {
            this.Module = pvModule;
            this.ParseTableEntries = pvParseTableEntries;
        }

    }

}
