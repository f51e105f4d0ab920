using System;

namespace Valnelix.IO.Commands
{
    /// <summary>
    /// The command group version a command class belongs to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    internal sealed class ProtocolVersionAttribute : Attribute
    {
        public double Version { get; private set; }

        public ProtocolVersionAttribute(double pvVersion)
        {
            Version = pvVersion;
        }
    }
}
