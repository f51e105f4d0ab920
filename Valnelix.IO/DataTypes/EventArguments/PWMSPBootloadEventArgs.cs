/*
 * Event data that pairs a PWMSPBootloadInterface with a PWMSPStatusInformationResult. Only this
 * assembly can create it, and both values are fixed at construction.
 */
using System;
using Valnelix.IO.Network;
using Valnelix.IO.Results;

namespace Valnelix.IO.DataTypes.EventArguments
{
  public class PWMSPBootloadEventArgs : EventArgs
  {
    public PWMSPBootloadInterface MSPBootload { get; private set; }
    public PWMSPStatusInformationResult Result { get; private set; }

    internal PWMSPBootloadEventArgs(PWMSPBootloadInterface pvMSPBootload, PWMSPStatusInformationResult pvResult)
    {
      Result = pvResult;
      MSPBootload = pvMSPBootload;
    }
  }
}
