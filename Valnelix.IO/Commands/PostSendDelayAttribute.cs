using System;

namespace Valnelix.IO.Commands
{
    /// <summary>
    /// Tells whether a request waits after sending, and which module setting holds the delay.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class, Inherited = false)]
    internal sealed class PostSendDelayAttribute : Attribute
    {
        public bool HasDelay { get; private set; }

        public ConfigurationArgumentType Argument { get; private set; }

        public PostSendDelayAttribute(bool pvHasDelay, ConfigurationArgumentType pvArgument)
        {
            HasDelay = pvHasDelay;
            Argument = pvArgument;
        }
    }
}
