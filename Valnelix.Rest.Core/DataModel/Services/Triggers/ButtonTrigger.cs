/*
 * A Trigger with no added members; its XML type name is button and its root element is services.
 */
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Services.Triggers
{
	[XmlRoot("services")]
	[XmlType("button")]
	[global::System.Serializable]
	public class ButtonTrigger : Trigger
	{
		public ButtonTrigger()
		{
		}
	}
}
