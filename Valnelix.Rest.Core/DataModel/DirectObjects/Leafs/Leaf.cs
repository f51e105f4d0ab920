/*
 * Maps a leaf element; all its content comes from DirectObject.
 */
using System;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.DirectObjects.Leafs
{
    [Serializable]
    [XmlType("leaf")]
    [XmlRoot("leaf")]
    public class Leaf : DirectObject
    {
    }
}
