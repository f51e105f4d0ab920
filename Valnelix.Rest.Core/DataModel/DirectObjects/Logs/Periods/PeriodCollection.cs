/*
 * Typed list of Period items that XML serialization reads and writes as a periods element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.DirectObjects.Logs.Periods
{
    [Serializable()]
    [XmlRoot("periods")]
    [XmlType("periods")]
    public class PeriodCollection : List<Period>
    {
    }
}
