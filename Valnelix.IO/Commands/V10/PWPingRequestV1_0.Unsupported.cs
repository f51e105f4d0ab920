using System;

namespace Valnelix.IO.Commands.V10
{
    /// <summary>
    /// The rest of PWPingRequestV1_0: it is sent in a single part.
    /// </summary>
    internal partial class PWPingRequestV1_0
    {
        public void PrepareNextPart()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This command takes no extra parameters, so any call here throws.
        /// </summary>
        public void SetExtraParameters(params object[] pvParameters)
        {
            throw new NotSupportedException();
        }
    }
}
