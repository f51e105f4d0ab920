#region Usings

using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Valnelix.Rest.Core.DataModel.DirectObjects;

#endregion

namespace Valnelix.Rest.Core.DataModel.Clients.ThirdParties
{
    /// <summary>
    /// Represents a collection of ThirdParties.
    /// </summary>
    [Serializable, XmlRoot("third_parties"), XmlType("third_parties")]
    public class ThirdPartyCollection : List<ThirdParty>
    {
    }
}
