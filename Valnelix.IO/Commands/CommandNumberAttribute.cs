using System;

namespace Valnelix.IO.Commands
{
    /// <summary>
    /// The four hex digit number a command class is sent or received under.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    internal sealed class CommandNumberAttribute : Attribute
    {
        public string Number { get; private set; }

        public CommandNumberAttribute(string pvNumber)
        {
            Number = pvNumber;
        }
    }
}
