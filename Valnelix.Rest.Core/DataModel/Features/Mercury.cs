/*
 * A Feature subtype that serializes as a mercury element.
 */
using System;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Features
{
    [Serializable, XmlType("mercury"), XmlRoot("mercury")]
    public class Mercury : Feature
    {
    }
}
