using System;

namespace Valnelix.IO.Commands
{
    /// <summary>
    /// Marks a command interface with the version of the data it processes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class, Inherited = false)]
    internal sealed class DataProcessingInterfaceVersionAttribute : Attribute
    {
        public double Version { get; private set; }

        public DataProcessingInterfaceVersionAttribute(double pvVersion)
        {
            Version = pvVersion;
        }
    }
}
