/*
 * A list of Module that XmlSerializer writes and reads as a root element named modules.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.DirectObjects.Modules
{
	[XmlRoot("modules")]
	[XmlType("modules")]
	[global::System.Serializable]
	public class ModuleCollection : List<Module>
	{
		public ModuleCollection()
		{
		}
	}
}
