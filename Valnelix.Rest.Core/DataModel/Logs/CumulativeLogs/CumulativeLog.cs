/*
 * A Log subtype serialized as a cumulative_log element, adding no members.
 */
using System;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Logs.CumulativeLogs
{
    [Serializable, XmlType("cumulative_log"), XmlRoot("cumulative_log")]
    public class CumulativeLog : Log
    {
    }
}
