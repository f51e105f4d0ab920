/*
 * A list of Group objects that the XML serializer reads and writes as a groups element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.DirectObjects.Composites.Groups
{
    [Serializable]
    [XmlType("groups")]
    [XmlRoot("groups")]
    public class GroupCollection : List<Group> { }
}
