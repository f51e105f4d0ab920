/*
 * Gives the network interface type the XML name lan, adding no members of its own.
 */
using System;
using System.Xml.Serialization;
using Valnelix.Rest.Core.DataModel.System.NetworkInterfaces;

namespace Valnelix.Rest.Core.DataModel.Configuration.Network
{
	[Serializable]
	[XmlType("lan")]
	[XmlRoot("lan")]
	public class Lan : NetworkInterface
	{
	}
}
