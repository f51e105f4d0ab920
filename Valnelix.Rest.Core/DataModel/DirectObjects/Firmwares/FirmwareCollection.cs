using System.Collections.Generic;
using System.Xml.Serialization;
using System;

namespace Valnelix.Rest.Core.DataModel.DirectObjects.Firmwares
{
	/// <summary>
	/// A collection of <see cref="Firmware"/> instances.
	/// </summary>
	[Serializable]
	[XmlRoot("firmwares")]
    [XmlType("firmwares")]
	public partial class FirmwareCollection : List<Firmware>
	{
	}
}
