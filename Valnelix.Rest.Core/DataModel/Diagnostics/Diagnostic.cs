#region Usings

using System;
using System.Xml.Serialization;

#endregion
namespace Valnelix.Rest.Core.DataModel.Diagnostics
{
    /// <summary>
    /// Represents a Diagnostic that holds the diagnostic info.
    /// </summary>
    [Serializable, XmlRoot("diagnostic"), XmlType("diagnostic")]
    public class Diagnostic
    {
        #region Properties

        /// <summary>
        /// The xml string for SystemLoadedModules.
        /// </summary>
        [XmlElement("system-lsmod")]
        public String _SystemLoadedModules { get; set; }

        /// <summary>
        /// Gets the system loaded modules.
        /// </summary>
        /// <value>
        /// The system loaded modules.
        /// </value>
        [XmlIgnore]
        public String SystemLoadedModules
        {
            // Null stays null; leading and trailing CR, LF, space and NUL characters are stripped
            // from the raw element text.
            get { return _SystemLoadedModules == null ? null : _SystemLoadedModules.Trim("\r\n \0".ToCharArray()); }

            // The setter stores the value unchanged; trimming is applied only when reading.
            set { _SystemLoadedModules = value; }
        }

        /// <summary>
        /// The xml string for SystemMemoryUsage.
        /// </summary>
        [XmlElement("system-free")]
        public String _SystemMemoryUsage { get; set; }

        /// <summary>
        /// Gets the system memory usage.
        /// </summary>
        /// <value>
        /// The system memory usage.
        /// </value>
        [XmlIgnore]
        public String SystemMemoryUsage
        {
            // Unlike the other fields, only the end is trimmed, so leading whitespace, such as
            // column alignment in the first line, is kept.
            get { return _SystemMemoryUsage == null ? null : _SystemMemoryUsage.TrimEnd("\r\n \0".ToCharArray()); }

            set { _SystemMemoryUsage = value; }
        }

        /// <summary>
        /// The xml string for SystemDiskUsage.
        /// </summary>
        [XmlElement("system-df")]
        public String _SystemDiskUsage { get; set; }

        /// <summary>
        /// Gets the system disk usage.
        /// </summary>
        /// <value>
        /// The system disk usage.
        /// </value>
        [XmlIgnore]
        public String SystemDiskUsage
        {
            // Trims both ends of CR, LF, space and NUL; null passes through as null.
            get { return _SystemDiskUsage == null ? null : _SystemDiskUsage.Trim("\r\n \0".ToCharArray()); }

            set { _SystemDiskUsage = value; }
        }

        /// <summary>
        /// The xml string for SystemNetworkStatus.
        /// </summary>
        [XmlElement("system-netstat")]
        public String _SystemNetworkStatus { get; set; }

        /// <summary>
        /// Gets the system network status.
        /// </summary>
        /// <value>
        /// The system network status.
        /// </value>
        [XmlIgnore]
        public String SystemNetworkStatus
        {
            // Trims both ends of CR, LF, space and NUL; null passes through as null.
            get { return _SystemNetworkStatus == null ? null : _SystemNetworkStatus.Trim("\r\n \0".ToCharArray()); }

            set { _SystemNetworkStatus = value; }
        }

        /// <summary>
        /// The xml string for SystemUptime.
        /// </summary>
        [XmlElement("system-uptime")]
        public String _SystemUptime { get; set; }

        /// <summary>
        /// Gets the system uptime.
        /// </summary>
        /// <value>
        /// The system uptime.
        /// </value>
        [XmlIgnore]
        public String SystemUptime
        {
            // Trims both ends of CR, LF, space and NUL; null passes through as null.
            get { return _SystemUptime == null ? null : _SystemUptime.Trim("\r\n \0".ToCharArray()); }

            set { _SystemUptime = value; }
        }

        /// <summary>
        /// The xml string for SystemLoadAverage.
        /// </summary>
        [XmlElement("system-loadavg")]
        public String _SystemLoadAverage { get; set; }

        /// <summary>
        /// Gets the system load average.
        /// </summary>
        /// <value>
        /// The system load average.
        /// </value>
        [XmlIgnore]
        public String SystemLoadAverage
        {
            // Trims both ends of CR, LF, space and NUL; null passes through as null.
            get { return _SystemLoadAverage == null ? null : _SystemLoadAverage.Trim("\r\n \0".ToCharArray()); }

            set { _SystemLoadAverage = value; }
        }

        /// <summary>
        /// The xml string for SystemProcesses.
        /// </summary>
        [XmlElement("system-ps")]
        public String _SystemProcesses { get; set; }

        /// <summary>
        /// Gets the system processes.
        /// </summary>
        /// <value>
        /// The system processes.
        /// </value>
        [XmlIgnore]
        public String SystemProcesses
        {
            // Trims both ends, so any leading space on a header line is lost.
            get { return _SystemProcesses == null ? null : _SystemProcesses.Trim("\r\n \0".ToCharArray()); }

            set { _SystemProcesses = value; }
        }

        /// <summary>
        /// The xml string for SystemVersion.
        /// </summary>
        [XmlElement("system-version")]
        public String _SystemVersion { get; set; }

        /// <summary>
        /// Gets the system version.
        /// </summary>
        /// <value>
        /// The system version.
        /// </value>
        [XmlIgnore]
        public String SystemVersion
        {
            // Trims both ends of CR, LF, space and NUL; null passes through as null.
            get { return _SystemVersion == null ? null : _SystemVersion.Trim("\r\n \0".ToCharArray()); }

            set { _SystemVersion = value; }
        }

        /// <summary>
        /// The xml string for LogNginxError.
        /// </summary>
        [XmlElement("log-nginx-error")]
        public String _LogNginxError { get; set; }

        /// <summary>
        /// Gets the log nginx error.
        /// </summary>
        /// <value>
        /// The log nginx error.
        /// </value>
        [XmlIgnore]
        public String LogNginxError
        {
            // Trims only the ends of the whole log text; the lines inside are kept as received.
            get { return _LogNginxError == null ? null : _LogNginxError.Trim("\r\n \0".ToCharArray()); }

            set { _LogNginxError = value; }
        }

        /// <summary>
        /// The xml string for LogNginxAccess.
        /// </summary>
        [XmlElement("log-nginx-access")]
        public String _LogNginxAccess { get; set; }

        /// <summary>
        /// Gets the log nginx access.
        /// </summary>
        /// <value>
        /// The log nginx access.
        /// </value>
        [XmlIgnore]
        public String LogNginxAccess
        {
            // Trims only the ends of the whole log text; the lines inside are kept as received.
            get { return _LogNginxAccess == null ? null : _LogNginxAccess.Trim("\r\n \0".ToCharArray()); }

            set { _LogNginxAccess = value; }
        }

        /// <summary>
        /// The xml string for LogSyslog.
        /// </summary>
        [XmlElement("log-syslog")]
        public String _LogSyslog { get; set; }

        /// <summary>
        /// Gets the log syslog.
        /// </summary>
        /// <value>
        /// The log syslog.
        /// </value>
        [XmlIgnore]
        public String LogSyslog
        {
            // Trims only the ends of the whole log text; the lines inside are kept as received.
            get { return _LogSyslog == null ? null : _LogSyslog.Trim("\r\n \0".ToCharArray()); }

            set { _LogSyslog = value; }
        }

        /// <summary>
        /// The xml string for LogValnelixCoreCurrent.
        /// </summary>
        [XmlElement("log-pwcore-current")]
        public String _LogValnelixCoreCurrent { get; set; }

        /// <summary>
        /// Gets the log valnelix core current.
        /// </summary>
        /// <value>
        /// The log valnelix core current.
        /// </value>
        [XmlIgnore]
        public String LogValnelixCoreCurrent
        {
            // Trims only the ends of the whole log text; the lines inside are kept as received.
            get { return _LogValnelixCoreCurrent == null ? null : _LogValnelixCoreCurrent.Trim("\r\n \0".ToCharArray()); }

            set { _LogValnelixCoreCurrent = value; }
        }

        /// <summary>
        /// The xml string for LogValnelixCoreAll.
        /// </summary>
        [XmlElement("log-pwcore-all")]
        public String _LogValnelixCoreAll { get; set; }

        /// <summary>
        /// Gets the log valnelix core all.
        /// </summary>
        /// <value>
        /// The log valnelix core all.
        /// </value>
        [XmlIgnore]
        public String LogValnelixCoreAll
        {
            // Trims only the ends of the whole log text; the lines inside are kept as received.
            get { return _LogValnelixCoreAll == null ? null : _LogValnelixCoreAll.Trim("\r\n \0".ToCharArray()); }

            set { _LogValnelixCoreAll = value; }
        }

        /// <summary>
        /// The xml string for LogDmesg.
        /// </summary>
        [XmlElement("log-dmesg")]
        public String _LogDmesg { get; set; }

        /// <summary>
        /// Gets the log dmesg.
        /// </summary>
        /// <value>
        /// The log dmesg.
        /// </value>
        [XmlIgnore]
        public String LogDmesg
        {
            // Trims only the ends of the whole log text; the lines inside are kept as received.
            get { return _LogDmesg == null ? null : _LogDmesg.Trim("\r\n \0".ToCharArray()); }

            set { _LogDmesg = value; }
        }


        #endregion
    }
}
