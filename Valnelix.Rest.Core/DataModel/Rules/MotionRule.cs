using System;
using System.Xml;
using System.Xml.Serialization;

#region Usings

#endregion

namespace Valnelix.Rest.Core.DataModel.Rules
{
	/// <summary>
	/// A valnelix rule of the type 'motion_rule'.
	/// </summary>
	[XmlRoot("motion_rule")]
	[XmlType("motion_rule", Namespace = "")]
    [Serializable]
	public class MotionRule : Rule
	{
        /// <summary>
        /// Gets or sets the sensitivity.
        /// </summary>
        [XmlElement("sensitivity")]
        public SensitivityType Sensitivity { get; set; }

        /// <summary>
        /// Gets or sets the daylight override.
        /// </summary>
        [XmlElement("daylight_override")]
        public ActionType DaylightOverride { get; set; }

        /// <summary>
        /// Gets or sets the delay.
        /// </summary>
        [XmlElement("delay")]
        public int Delay { get; set; }
	}
}
