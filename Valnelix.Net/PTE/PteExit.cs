/*
 * Exception type that only passes its message to the base Exception.
 */
using System;
using Valnelix.Net.PTE.Parser;
using Valnelix.Net.PTE.Objects;

namespace Valnelix.Net.PTE
{
    public class PteExit : Exception
    {
        public PteExit(string msg) : base(msg) { }
    }
}
