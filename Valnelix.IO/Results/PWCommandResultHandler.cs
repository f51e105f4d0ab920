using System;
using System.Linq;

namespace Valnelix.IO.Results
{
    /// <summary>
    /// Delegate for result publishing by PWController and PWNetworkInterface
    /// </summary>
    /// <param name="sender">Sender of the result (PWController or PWNetworkInterface)</param>
    /// <param name="commandHandle">The command sent from sender, which received result</param>
    /// <param name="e">Eventdata, including result of the operation requested by the earlier command</param>
    public delegate void PWCommandResultHandler(object sender, UInt64 commandHandle, PWCommandResultEventArgs e);
}
