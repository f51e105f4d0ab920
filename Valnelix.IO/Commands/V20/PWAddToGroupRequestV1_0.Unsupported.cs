using System;

namespace Valnelix.IO.Commands.V20
{
    /// <summary>
    /// The rest of PWAddToGroupRequestV1_0: it is sent in a single part.
    /// </summary>
    internal partial class PWAddToGroupRequestV1_0
    {
        public void PrepareNextPart()
        {
            throw new NotSupportedException();
        }
    }
}
