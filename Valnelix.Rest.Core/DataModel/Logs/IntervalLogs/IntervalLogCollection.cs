/*
 * A list of interval logs that serializes under the interval_logs XML element name.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Logs.IntervalLogs
{
	[Serializable]
	[XmlType("interval_logs")]
	[XmlRoot("interval_logs")]
	public class IntervalLogCollection : List<IntervalLog>
	{
	}
}
