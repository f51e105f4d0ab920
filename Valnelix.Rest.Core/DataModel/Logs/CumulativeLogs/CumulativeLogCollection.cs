/*
 * A list of cumulative logs that XML-serializes under a cumulative_logs root element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Logs.CumulativeLogs
{
    [Serializable, XmlRoot("cumulative_logs"), XmlType("cumulative_logs")]
    public class CumulativeLogCollection : List<CumulativeLog>
    {
    }
}
