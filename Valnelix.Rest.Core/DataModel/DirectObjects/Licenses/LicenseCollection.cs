/*
 * A list of License objects that XmlSerializer reads and writes under the element name licenses.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.DirectObjects.Licenses
{
    [Serializable]
    [XmlRoot("licenses")]
    [XmlType("licenses")]
    public class LicenseCollection : List<License>
    {
    }
}
