using System;
using Valnelix.Rest.Core.DataModel.Diagnostics;

namespace Valnelix.Rest.Core.ValnelixEventArgs.Diagnostics
{
	/// <summary>
	/// Plain event data carrying a single diagnostic, with no error or cancellation state.
	/// </summary>
	public class DiagnosticEventArgs : EventArgs
	{

		#region Public Properties

		/// <summary>
		/// Gets or sets the diagnostic.
		/// </summary>
		/// <value>
		/// The diagnostic.
		/// </value>
		public Diagnostic Diagnostic { get; internal set; }

		#endregion

		#region -- ctor --

		/// <summary>
		/// Initializes a new insance of the <see cref="Valnelix.Rest.Core.ValnelixEventArgs.Diagnostics.DiagnosticEventArgs"/> class.
		/// </summary>
		public DiagnosticEventArgs() { }

		/// <summary>
		/// Initializes a new insance of the <see cref="Valnelix.Rest.Core.ValnelixEventArgs.Diagnostics.DiagnosticEventArgs"/> class.
		/// </summary>
		/// <param name="diagnostic">Diagnostic.</param>
		public DiagnosticEventArgs(Diagnostic diagnostic) { Diagnostic = diagnostic; }

		#endregion

	}
}
