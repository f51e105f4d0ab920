using System;
using System.ComponentModel;
using Valnelix.Rest.Core.DataModel.DirectObjects.Projects;

namespace Valnelix.Rest.Core.ValnelixEventArgs.Projects
{
    /// <summary>
    /// Base eventarguments for asynchronous requests for a projectcollection
    /// </summary>
    public class ProjectsReceivedEventArgs : AsyncCompletedEventArgs
    {
        #region Properties
        /// <summary>
        /// Gets the projectcollection
        /// </summary>
        public ProjectCollection Projects { get; internal set; }
        #endregion
        #region Constructor(s)
        /// <summary>
        /// IncompleteConstructor
        /// </summary>
        public ProjectsReceivedEventArgs()
            : base(null, false, null)
        {
        }

        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="projects">The projects</param>
        /// <param name="error"></param>
        /// <param name="cancelled"></param>
        /// <param name="userState"></param>
        public ProjectsReceivedEventArgs(ProjectCollection projects, Exception error = null, bool cancelled = false, object userState = null)
            : base(error, cancelled, userState)
        {
            // Projects may be null when the request failed or was cancelled. Check Error and
            // Cancelled first, because the base class gives no guarantee that a result exists.
            Projects = projects;
        }
        #endregion
    }
}
