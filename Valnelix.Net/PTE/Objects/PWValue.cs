/*
 * Declares an empty internal class with no members.
 */
using Valnelix.Net.PTE.Parser;

namespace Valnelix.Net.PTE.Objects
{
    class PWValue
    {
    }
}
