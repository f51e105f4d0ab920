/*
 * A list of Project that XmlSerializer writes and reads as a root element named projects.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.DirectObjects.Projects
{
	[XmlRoot("projects")]
	[XmlType("projects")]
	[global::System.Serializable]
	public class ProjectCollection : List<Project>
	{
		public ProjectCollection()
		{
		}
	}
}
