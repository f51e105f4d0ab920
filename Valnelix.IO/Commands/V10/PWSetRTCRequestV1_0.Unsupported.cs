using System;

namespace Valnelix.IO.Commands.V10
{
    /// <summary>
    /// The rest of PWSetRTCRequestV1_0: it is sent in a single part.
    /// </summary>
    internal partial class PWSetRTCRequestV1_0
    {
        public void PrepareNextPart()
        {
            throw new NotSupportedException();
        }
    }
}
