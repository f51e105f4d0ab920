using System;

namespace Valnelix.IO.Commands.V10
{
    /// <summary>
    /// The rest of PWResetRequestV1_0: it is sent in a single part.
    /// </summary>
    internal partial class PWResetRequestV1_0
    {
        public void PrepareNextPart()
        {
            throw new NotSupportedException();
        }
    }
}
