using System;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Protocols.DutchSmartMeterRequirements
{
	/// <summary>
	/// Gas meter read over the smart meter's M-Bus; serialized as "dsmrgas".
	/// </summary>
	[Serializable]
	[XmlType("dsmrgas")]
	[XmlRoot("dsmrgas")]
	public class DsmrGas : Dsmr
	{
	}

	/// <summary>
	/// Same gas meter under the "dsmr_gas" element name, as Dsmr_Main is to DsmrMain.
	/// </summary>
	[Serializable]
	[XmlType("dsmr_gas")]
	[XmlRoot("dsmr_gas")]
	public class Dsmr_Gas : DsmrGas
	{
	}
}
