/*
 * List of Service items serialized under the services element name, with no behaviour beyond the
 * base list.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Services
{
    [Serializable]
    [XmlType("services")]
    [XmlRoot("services")]
    public class ServiceCollection : List<Service> { }
}
