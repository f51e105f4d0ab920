/*
 * Exposes its base type under the XML name dsmr_main, adding no members.
 */
using System;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Protocols.DutchSmartMeterRequirements
{
	[Serializable]
	[XmlRoot("dsmr_main")]
	[XmlType("dsmr_main")]
	public class Dsmr_Main : DsmrMain
	{
	}
}
