/*
 * Exception type with no message or extra data.
 */
using System;
using Valnelix.Net.PTE.Objects;

namespace Valnelix.Net.PTE
{
    public class PteEOB : Exception
    {
        public PteEOB()
        {
        }
    }
}
