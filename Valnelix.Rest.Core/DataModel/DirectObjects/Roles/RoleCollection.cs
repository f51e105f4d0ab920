#region Usings

using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Valnelix.Rest.Core.DataModel.Rules;
using Valnelix.Rest.Core.Helpers;

#endregion

namespace Valnelix.Rest.Core.DataModel.DirectObjects.Roles
{
    /// <summary>
    /// Represents a collection of Roles.
    /// </summary>
    [Serializable]
    [XmlType("roles"), XmlRoot("roles")]
    public class RoleCollection : List<Role>
    {
    }
}
