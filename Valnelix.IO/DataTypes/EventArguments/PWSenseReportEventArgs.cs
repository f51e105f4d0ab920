/*
 * Pairs a sense module interface with its report result as event data. The internal constructor
 * sets both once, and they are read-only afterwards.
 */
using System;
using Valnelix.IO.Network;
using Valnelix.IO.Results;

namespace Valnelix.IO.DataTypes.EventArguments
{
	public class PWSenseReportEventArgs : EventArgs
	{
		internal PWSenseReportEventArgs(PWSenseInterface pvSense, PWSenseReportResult pvResult)
		{
			Result = pvResult;
			Sense = pvSense;
		}

		public PWSenseInterface Sense { get; private set; }

		public PWSenseReportResult Result { get; private set; }
	}
}
