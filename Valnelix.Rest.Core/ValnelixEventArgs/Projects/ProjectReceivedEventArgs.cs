using System;
using System.ComponentModel;
using Valnelix.Rest.Core.DataModel.DirectObjects.Projects;

namespace Valnelix.Rest.Core.ValnelixEventArgs.Projects
{
	/// <summary>
	/// Result of an asynchronous project request; the base class carries the error, cancellation
	/// flag and user state.
	/// </summary>
	public class ProjectReceivedEventArgs : AsyncCompletedEventArgs
	{

		#region Public Properties

		/// <summary>
		/// Gets or sets the project.
		/// </summary>
		public Project Project { get; internal set; }

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="Valnelix.Rest.Core.ValnelixEventArgs.Projects.ProjectReceivedEventArgs"/> class.
		/// </summary>
		public ProjectReceivedEventArgs()
            : base(null, false, null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Valnelix.Rest.Core.ValnelixEventArgs.Projects.ProjectReceivedEventArgs"/> class.
		/// </summary>
		/// <param name="project">The project.</param>
		/// <param name="error">The error.</param>
		/// <param name="cancelled">if set to <c>true</c> [cancelled].</param>
		/// <param name="userState">State of the user.</param>
		public ProjectReceivedEventArgs(Project project, Exception error = null, bool cancelled = false, object userState = null) : base(error, cancelled, userState)
		{
			// Project is assigned whether or not an error is supplied, so it may be null.
			Project = project;
		}

		#endregion
	}
}
