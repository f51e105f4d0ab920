/*
 * A list of measurements that XML-serializes under a measurements root element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Logs.Measurements
{
    [Serializable, XmlType("measurements"), XmlRoot("measurements")]
    public class MeasurementCollection : List<Measurement>
    {
    }
}
