/*
 * Describes the restxml document root, which carries two XML arrays, rules and domain_objects. The
 * XML serializer picks the concrete class of each child from its element name, so a thermo_rule
 * element becomes a ThermoRule.
 */
using System;
using System.Xml.Serialization;
using Valnelix.Rest.Core.DataModel.DirectObjects.Composites.Groups;
using Valnelix.Rest.Core.DataModel.DirectObjects.Composites.Locations;
using Valnelix.Rest.Core.DataModel.DirectObjects.Leafs.Appliances;
using Valnelix.Rest.Core.DataModel.DirectObjects.Modules;
using Valnelix.Rest.Core.DataModel.Rules;

namespace Valnelix.Rest.Core.DataModel
{
	[Serializable]
	[XmlRoot("restxml")]
	[XmlType("restxml")]
	public class RestXml
	{
		/// <summary>
		/// Each rule subtype needs its own XmlArrayItem here, because element names that are not
		/// listed are skipped by the deserializer rather than mapped.
		/// </summary>
		[XmlArray("rules")]
		[XmlArrayItem("rule", typeof(Rule))]
		[XmlArrayItem("button_rule", typeof(ButtonRule))]
		[XmlArrayItem("firmware_rule", typeof(FirmwareRule))]
		[XmlArrayItem("hygro_rule", typeof(HygroRule))]
		[XmlArrayItem("motion_rule", typeof(MotionRule))]
		[XmlArrayItem("schedule_rule", typeof(ScheduleRule))]
		[XmlArrayItem("switch_rule", typeof(SwitchRule))]
		[XmlArrayItem("thermo_rule", typeof(ThermoRule))]
		public RuleCollection Rules { get; set; }
		
		/// <summary>
		/// Accepts appliances, groups, locations and modules alongside the same rule element names,
		/// so items of several types share this collection. A rule subtype added to Rules must also
		/// be listed here to be read inside domain_objects.
		/// </summary>
		[XmlArray("domain_objects")]
		[XmlArrayItem("appliance", typeof(Appliance))]
		[XmlArrayItem("group", typeof(Group))]
		[XmlArrayItem("location", typeof(Location))]
		[XmlArrayItem("module", typeof(Module))]
		[XmlArrayItem("rule", typeof(Rule))]
		[XmlArrayItem("button_rule", typeof(ButtonRule))]
		[XmlArrayItem("firmware_rule", typeof(FirmwareRule))]
		[XmlArrayItem("hygro_rule", typeof(HygroRule))]
		[XmlArrayItem("motion_rule", typeof(MotionRule))]
		[XmlArrayItem("schedule_rule", typeof(ScheduleRule))]
		[XmlArrayItem("switch_rule", typeof(SwitchRule))]
		[XmlArrayItem("thermo_rule", typeof(ThermoRule))]
		public DomainObjectCollection DomainObjects { get; set; }
	}
}
