#region Usings

using System;
using System.Web;
using System.Xml.Serialization;
using Valnelix.Rest.Core.DataModel.DirectObjects;
using Valnelix.Rest.Core.DataModel.Services.Meters.PointMeters;

#endregion

namespace Valnelix.Rest.Core.DataModel.Services.Meters.PointMeters
{
    /// <summary>
    /// Represents an electricity point meter.
    /// </summary>
    [Serializable, XmlRoot("electricity_point_meter"), XmlType("electricity_point_meter")]
    public class ElectricityPointMeter : PointMeter
    {
    }
}
