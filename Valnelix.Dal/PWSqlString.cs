/*
 * Wraps a string in its own type; ToString returns it unchanged.
 */
using System.Data.Common;

namespace Valnelix.Dal
{
    public class PWSqlString
    {
        private string value;

        public PWSqlString(string v)
        {
            value = v;
        }

        /// <summary>
        /// Returns null if constructed with null.
        /// </summary>
        public override string ToString()
        {
            return value;
        }
    }
}
