using System;

namespace Valnelix.IO.Commands
{
    /// <summary>
    /// Names the reply interface or result type a request expects; null when it expects none.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class, Inherited = false)]
    internal sealed class ReplyTypeAttribute : Attribute
    {
        public Type ReplyType { get; private set; }

        public ReplyTypeAttribute(Type pvReplyType)
        {
            ReplyType = pvReplyType;
        }
    }
}
