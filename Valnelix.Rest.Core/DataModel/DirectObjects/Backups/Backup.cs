/*
 * Backup record serialized as a backup element with its file size and MD5 checksum. Its display
 * name is not stored but built from the creation date.
 */
using System;
using System.Net.NetworkInformation;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.DirectObjects.Backups
{
    [Serializable]
    [XmlType("backup")]
    [XmlRoot("backup")]
    public class Backup : DirectObject
    {
        #region Properties

        [XmlElement("file_size")]
        public long FileSize { get; set; }

        [XmlElement("md5")]
        public string Md5 { get; set; }

        [XmlIgnore]
        public override string Name
        {
            // Null when CreatedDate is unset; otherwise the short day name, day-month-year and
            // 24-hour time, formatted in the current culture.
            get { return CreatedDate == null ? null : CreatedDate.Value.ToString("ddd dd-MM-yyyy HH:mm"); }
        }
        #endregion
    }
}
