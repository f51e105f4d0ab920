using Valnelix.IO.Network;
namespace Valnelix.IO.Results
{
    /// <summary>
    /// PWRemoveNodeFromNetworkResult is a command result specialisation for successfull removal requests. The command PWCRemoveNodeFromNetwork returns this.
    /// </summary>
    public class PWRemoveNodeFromNetworkResult : PWCommandResult
    {
        #region Properties

        /// <summary>
        /// The NCModule (Network Coordinator or Circle+) executed the request.
        /// </summary>
        public ulong NCMacId
        {
            get { return this._NCModule; }
        }

        /// <summary>
        /// Gets the removed module.
        /// </summary>
        /// <value>The removed module.</value>
        public ulong RemovedModule
        {
            get { return this._RemovedModule; }
        }

        /// <summary>
        /// Gets a value indicating whether [the device] was removed.
        /// </summary>
        /// <value><c>true</c> if removed; otherwise, <c>false</c>.</value>
        internal bool Removed
        {
            get { return this._Removed; }
        }
        #endregion

        #region Fields

        private ulong _NCModule;
        private ulong _RemovedModule;
        private bool _Removed;

        #endregion

        #region Constructors
        /// <summary>
        /// pvNCModule must not be null because its MacId is read at once; the module itself is not
        /// kept.
        /// </summary>
        internal PWRemoveNodeFromNetworkResult(PWModuleInterface pvNCModule, ulong pvRemovedModule, byte pvRemoved)
        {
            this._NCModule = pvNCModule.MacId;
            this._RemovedModule = pvRemovedModule;
            // Any non-zero byte counts as removed, so 1 and 255 both give true.
            if (pvRemoved > 0)
                this._Removed = true;
            else
                this._Removed = false;
        }
        #endregion
    }
}
