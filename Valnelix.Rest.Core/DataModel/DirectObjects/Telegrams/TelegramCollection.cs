/*
 * List of Telegram items serialized under the telegrams element name, with no behaviour beyond the
 * base list.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.DirectObjects.Telegrams
{
    [Serializable]
    [XmlType("telegrams")]
    [XmlRoot("telegrams")]
    public class TelegramCollection : List<Telegram>
    {
    }
}
