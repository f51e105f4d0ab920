/*
 * Command result holding a table from int index to 64-bit MAC, kept sorted by index. addTableEntry
 * fills it and silently skips ulong.MaxValue.
 */
using System.Collections.Generic;

namespace Valnelix.IO.Results
{
  public class PWPopulateCommandResult : PWCommandResult
  {
    private SortedList<int, ulong> _ModuleTable = new SortedList<int, ulong>();
    public SortedList<int, ulong> ModuleTable
    {
      get { return _ModuleTable; }
    }

    internal PWPopulateCommandResult()
    {
    }

    internal void addTableEntry(int pvIndex, ulong pvMac)
    {
      if (pvMac == ulong.MaxValue)
      {
        return;
      }

      // A second entry for an index already present is ignored rather than overwriting the first.
      if (!_ModuleTable.ContainsKey(pvIndex))
      {
        _ModuleTable.Add(pvIndex, pvMac);
      }
    }
  }
}
