using System;

namespace Valnelix.IO.Commands.V10
{
    /// <summary>
    /// The rest of PWSetRelayRequestV1_0: it is sent in a single part.
    /// </summary>
    internal partial class PWSetRelayRequestV1_0
    {
        public void PrepareNextPart()
        {
            throw new NotSupportedException();
        }
    }
}
