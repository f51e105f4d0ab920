using System;
using Valnelix.IO.DataTypes;

namespace Valnelix.IO.Commands
{
    /// <summary>
    /// Tells whether a request goes through the request queue, with its default priority and the
    /// number of parts it is sent in.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class, Inherited = false)]
    internal sealed class PWQueueableAttribute : Attribute
    {
        public bool Queueable { get; private set; }

        public PWRequestPriority Priority { get; private set; }

        public int Parts { get; private set; }

        public PWQueueableAttribute(bool pvQueueable)
            : this(pvQueueable, PWRequestPriority.Normal, 1)
        {
        }

        public PWQueueableAttribute(bool pvQueueable, PWRequestPriority pvPriority, int pvParts)
        {
            Queueable = pvQueueable;
            Priority = pvPriority;
            Parts = pvParts;
        }
    }
}
