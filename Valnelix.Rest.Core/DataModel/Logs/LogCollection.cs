/*
 * List of Log entries that the XML serializer handles as a logs element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Logs
{
    [Serializable]
    [XmlRoot("logs")]
    [XmlType("logs")]
    public class LogCollection : List<Log> { }
}
