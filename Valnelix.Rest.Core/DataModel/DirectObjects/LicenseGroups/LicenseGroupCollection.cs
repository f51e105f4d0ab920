/*
 * List of LicenseGroup items serialized under the license_groups element name, with no behaviour
 * beyond the base list.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.DirectObjects.LicenseGroups
{
    [Serializable]
    [XmlRoot("license_groups")]
    [XmlType("license_groups")]
    public class LicenseGroupCollection : List<LicenseGroup>
    {
    }
}
