#region Using

using System;
using Valnelix.Rest.Core.DataModel.DirectObjects.Projects;

#endregion

namespace Valnelix.Rest.Core.ValnelixEventArgs.Projects
{
    /// <summary>
    /// Carries one Project; the setter is internal, so only this assembly can change it after
    /// construction.
    /// </summary>
    public class ProjectEventArgs : EventArgs
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectEventArgs"/> class.
        /// </summary>
        public ProjectEventArgs()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectEventArgs"/> class.
        /// </summary>
        /// <param name="project">The <see cref="Project"/> to encapsulate.</param>
        public ProjectEventArgs(Project project)
        {
            // Stored as given; null is allowed.
            Project = project;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the <see cref="Project"/> encapsulated by <see cref="ProjectEventArgs"/>.
        /// </summary>
        public Project Project { get; internal set; }

        #endregion
    }
}
