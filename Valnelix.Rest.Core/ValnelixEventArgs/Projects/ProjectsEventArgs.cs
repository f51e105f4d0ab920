/*
 * Event data carrying a ProjectCollection to handlers. Because the setter is internal, code
 * outside this assembly can read the collection but cannot replace it.
 */
namespace Valnelix.Rest.Core.ValnelixEventArgs.Projects
{
    using System;
    using Valnelix.Rest.Core.DataModel.DirectObjects.Projects;

    /// <summary>
    /// The <b>ProjectsEventArgs</b>
    /// </summary>
    public class ProjectsEventArgs : EventArgs
    {
        /// <summary>
        /// The Projects
        /// </summary>
        public ProjectCollection Projects { get; internal set; }

        /// <summary>
        /// Leaves Projects null, so handlers must allow for a missing collection.
        /// </summary>
        public ProjectsEventArgs()
            : base()
        { }
        public ProjectsEventArgs(ProjectCollection projects)
            : base()
        {
            this.Projects = projects;
        }
    }
}
