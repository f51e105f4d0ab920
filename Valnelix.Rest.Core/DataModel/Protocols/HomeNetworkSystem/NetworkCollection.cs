/*
 * A list of networks that serializes as a networks XML element holding its items.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Protocols.HomeNetworkSystem
{
	[Serializable]
	[XmlRoot("networks")]
	[XmlType("networks")]
	public class NetworkCollection : List<Network>
	{
	}
}
