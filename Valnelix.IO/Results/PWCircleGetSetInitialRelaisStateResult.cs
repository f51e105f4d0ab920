/*
 * Holds a module interface and an initial relay state value as a command result; both are set once
 * through the internal constructor and are read-only outside it.
 */
namespace Valnelix.IO.Results
{
    public class PWCircleGetSetInitialRelaisStateResult : PWCommandResult
    {
        public Network.PWModuleInterface Module { get; private set; }
        public DataTypes.PWInitialRelaisStateType InitialRelaisState { get; private set; }
#region Constructor
        internal PWCircleGetSetInitialRelaisStateResult(Network.PWModuleInterface pvModule, DataTypes.PWInitialRelaisStateType pvInitialRelaisState)
        {
            Module = pvModule;
            InitialRelaisState = pvInitialRelaisState;
        }
#endregion
    }
}
