/*
 * Extends the I2C data result with a second handler, an original command handle and a priority.
 * Only the first handler is passed to the base class. The dispatched handler and the priority are
 * fixed at construction, while OriginalHandle can still be set within the assembly.
 */
namespace Valnelix.IO.Results
{
    using Valnelix.IO.DataTypes;
    using Valnelix.IO.Network;

    /// <summary>Used as base class for all local (provided in the commandresulteventargs) classes</summary>
    public abstract class PWCelsiusDispatcherResult : PWBaseI2CDataResult
    {
        #region Properties (3) 

        internal PWCommandResultHandler DispatchedHandler { get; private set; }
        internal ulong OriginalHandle { get; set; }
        internal PWRequestPriority Priority { get; private set; }

        #endregion

        #region Constructors (1) 

        internal PWCelsiusDispatcherResult(PWCommandResultHandler pvResultHandler, PWCommandResultHandler pvDispatchedHandler, PWRequestPriority pvPriority)
            : base(pvResultHandler)
        {
            this.Priority = pvPriority;
            this.DispatchedHandler = pvDispatchedHandler;
        }

        #endregion
    }
}
