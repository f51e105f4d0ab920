/*
 * Backup list that XmlSerializer reads and writes as the root or typed element named backups.
 */
namespace Valnelix.Rest.Core.DataModel.DirectObjects.Backups {
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Xml.Serialization;

    [Serializable]
    [XmlRoot("backups")]
    [XmlType("backups")]
    public class BackupCollection : List<Backup> {

    }
}
