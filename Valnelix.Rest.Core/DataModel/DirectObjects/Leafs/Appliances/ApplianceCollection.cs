/*
 * A plain list of appliances that XML-serializes under an appliances root element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.DirectObjects.Leafs.Appliances
{
    [Serializable, XmlType("appliances"), XmlRoot("appliances")]
    public class ApplianceCollection : List<Appliance>
    {
    }
}
