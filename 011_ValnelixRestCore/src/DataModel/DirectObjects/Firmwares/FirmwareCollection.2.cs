namespace Valnelix.Rest.Core.DataModel.DirectObjects.Firmwares {
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// Holds mixed firmware subclasses; Update's attributes decide which element names are read.
    /// </summary>
    [Serializable]
    [XmlRoot("firmware_list")]
    [XmlType("firmware_list")]
    public class FirmwareCollection : List<Firmware>{
    }
}
