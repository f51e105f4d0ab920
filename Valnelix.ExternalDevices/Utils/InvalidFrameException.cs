using System;

namespace Valnelix.Utils
{
    /// <summary>
    /// Thrown when a received or built protocol frame cannot be read or sent (M-Bus frames).
    /// </summary>
    public class InvalidFrameException : Exception
    {
        public InvalidFrameException(string message)
            : base(message)
        { }
    }
}
