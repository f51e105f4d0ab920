using System.Collections.Generic;

namespace Valnelix.IO.Results
{
    /// <summary>
    /// PWLocateMCResult is a command result specialisation for successfull requests of module coordinators. The command PWCLocateMC returns this.
    /// </summary>
    public class PWLocateMCResult : PWCommandResult
    {
        #region Properties
        /// <summary>
        /// Gets the ports the request was sent to.
        /// </summary>
        public IList<PWPort> Ports
        {
            get { return this._Ports; }
        }
        #endregion

        #region Fields

        /// <summary>
        /// Starts with room for five ports; the list grows past that as needed.
        /// </summary>
        private List<PWPort> _Ports = new List<PWPort>(5);
        #endregion

        #region Constructors
        internal PWLocateMCResult()
        {
        }

        #endregion

        #region Owner methods

        /// <summary>
        /// Ports are appended in call order and duplicates are kept.
        /// </summary>
        internal void AddPort(PWPort pvPort)
        {
            this._Ports.Add(pvPort);
        }

        #endregion
    }
}
