using System;
using System.Collections.Generic;
using System.Xml.Serialization;
#region Usings

#endregion

namespace Valnelix.Rest.Core.DataModel.Protocols.DutchSmartMeterRequirements
{
    /// <summary>
    /// A valnelix protocol of the type 'dsmrmain'.
    /// </summary>
    [Serializable]
    [XmlType("dsmrmain")]
    [XmlRoot("dsmrmain")]
    public class DsmrMain : Dsmr
    {
        /// <summary>
        /// Gets or sets the dsmr mbuses.
        /// </summary>
        [XmlArray("dsmrmbuses")]
        [XmlArrayItem(ElementName = "dsmr_main", Type = typeof(Dsmr_Main))]
        [XmlArrayItem(ElementName = "dsmr_gas", Type = typeof(Dsmr_Gas))]
        [XmlArrayItem(ElementName = "dsmrgas", Type = typeof(DsmrGas))]
        [XmlArrayItem(ElementName = "dsmrmain", Type = typeof(DsmrMain))]
        [XmlArrayItem(ElementName = "dsmr", Type = typeof(Dsmr))]
        public List<Dsmr> DsmrMbuses { get; set; }
    }
}
