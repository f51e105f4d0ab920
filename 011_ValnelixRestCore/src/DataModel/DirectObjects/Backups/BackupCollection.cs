namespace Valnelix.Rest.Core.DataModel.DirectObjects.Backups {
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// Root element "backups" for a list of backup records.
    /// </summary>
    [Serializable]
    [XmlRoot("backups")]
    [XmlType("backups")]
    public class BackupCollection : List<Backup> {

    }
}
