/*
 * Command result carrying a DateTime and a 64-bit MacId, each set once by the internal
 * constructor.
 */
using System;

namespace Valnelix.IO.Results
{
  public class PWEswImageValidationResult : PWCommandResult
  {
    public DateTime Timestamp { get; private set; }
    public ulong MacId { get; private set; }

    internal PWEswImageValidationResult(DateTime pvTimestamp, ulong pvMacId)
    {
      Timestamp = pvTimestamp;
      MacId = pvMacId;
    }    
  }
}
