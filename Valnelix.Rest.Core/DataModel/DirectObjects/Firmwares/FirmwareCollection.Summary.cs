namespace Valnelix.Rest.Core.DataModel.DirectObjects.Firmwares {
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Xml.Serialization;

    /// <summary>
    /// Holds mixed firmware subclasses; Update's attributes decide which element names are read.
    /// </summary>
    // One copy of FirmwareCollection: its XML names ("firmwares") stand in FirmwareCollection.cs.
    public partial class FirmwareCollection : List<Firmware>{
    }
}
