/*
 * A Service subtype serialized as a trigger element, adding no members.
 */
using System;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Services.Triggers
{
    [Serializable, XmlRoot("trigger"), XmlType("trigger")]
    public class Trigger : Service
    {
    }
}
