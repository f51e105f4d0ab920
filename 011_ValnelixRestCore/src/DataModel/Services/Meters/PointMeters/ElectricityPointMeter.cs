#region Usings

using System;
using System.Web;
using System.Xml.Serialization;
using Valnelix.Rest.Core.DataModel.DirectObjects;
using Valnelix.Rest.Core.DataModel.Measurements;
using Valnelix.Rest.Core.DataModel.Measurements.Logs;
using Valnelix.Rest.Core.DataModel.Organizations;
using Valnelix.Rest.Core.DataModel.Utilities;
using Valnelix.Rest.Core.DataModel.Services.Meters.PointMeters;
using Valnelix.Rest.Core.DataModel.DirectObjects.Collections;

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
