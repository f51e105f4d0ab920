/*
 * Rule boundary holding a numeric threshold and an action, both written as XML attributes on a
 * rule_boundary element.
 */
using System;
using System.Xml.Serialization;
using Valnelix.Rest.Core.CommunicationsClient;
using Valnelix.Rest.Core.DataModel.DirectObjects;

namespace Valnelix.Rest.Core.DataModel.Rules
{
    [Serializable]
    [XmlType("rule_boundary")]
    [XmlRoot("rule_boundary")]
    public class RuleBoundary
    {
        #region Properties
        /// <summary>
        /// XmlSerializer writes this double in its invariant XML number format, whatever the
        /// culture.
        /// </summary>
        [XmlAttribute("boundary")]
        public double Boundary { get; set; }

        [XmlAttribute("action")]
        public ActionType Action { get; set; }

        #endregion
    }
}
