/*
 * Serializes as a third_party element and adds nothing to Client.
 */
using System;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Clients.ThirdParties
{
    [Serializable, XmlType("third_party"), XmlRoot("third_party")]
    public class ThirdParty : Client
    {
        
    }
}
