/*
 * Models a schedule element that is itself a list of Edge items.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Rules.ScheduleRules {

	[Serializable]
	[XmlType("schedule")]
	[XmlRoot("schedule")]
	public class Schedule : List<Edge> {

	}
}
