using System;
using System.ComponentModel;
using Valnelix.Rest.Core.DataModel.DirectObjects.Modules;

namespace Valnelix.Rest.Core.ValnelixEventArgs.Modules
{
    /// <summary>
    /// Base eventarguments for asynchronous requests for modulecollections
    /// </summary>
    public class ModulesReceivedEventArgs : AsyncCompletedEventArgs
    {
        #region Properties
        /// <summary>
        /// Gets the modulecollection
        /// </summary>
        public ModuleCollection Modules { get; internal set; }
        #endregion
        #region Constructor(s)
        /// <summary>
        /// IncompleteConstructor
        /// </summary>
        public ModulesReceivedEventArgs()
            : base(null, false, null)
        {
        }

        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="modules">The modules</param>
        /// <param name="error"></param>
        /// <param name="cancelled"></param>
        /// <param name="userState"></param>
        public ModulesReceivedEventArgs(ModuleCollection modules, Exception error = null, bool cancelled = false, object userState = null)
            : base(error, cancelled, userState)
        {
            // Modules may be null, for example when error or cancelled is set. Callers should
            // check Error and Cancelled before they read it.
            Modules = modules;
        }
        #endregion
    }
}
