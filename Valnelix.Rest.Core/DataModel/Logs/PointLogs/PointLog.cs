/*
 * Declares the point_log element type, with all its data inherited from Log, and a list type for
 * point_logs elements.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Logs.PointLogs
{
    [Serializable]
    [XmlRoot("point_log")]
    [XmlType("point_log")]
    public class PointLog : Log
    {
    }

    [Serializable]
    [XmlRoot("point_logs")]
    [XmlType("point_logs")]
    public class PointLogCollection : List<PointLog>
    {
    }
}
