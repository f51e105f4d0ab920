/*
 * A Trigger subtype serialized as a motion_trigger element, adding no members.
 */
using System;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Services.Triggers
{
    [Serializable, XmlType("motion_trigger"), XmlRoot("motion_trigger")]
    public class MotionTrigger : Trigger
    {
    }
}
