/*
 * Serializes a list of Location items as one locations element and reads it back.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.DirectObjects.Composites.Locations
{
    [Serializable]
    [XmlType("locations")]
    [XmlRoot("locations")]
    public class LocationCollection : List<Location>
    {
    }
}
