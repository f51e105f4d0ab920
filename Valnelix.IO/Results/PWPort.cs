/*
 * Pairs a port identifier with the stack status reported for it; both are set once by internal
 * code.
 */
namespace Valnelix.IO.Results
{
    public class PWPort
    {
        internal PWPort(string pvIdentifier, PWStackStatusResult pvStackstatus)
        {
            Identifier = pvIdentifier;
            StackStatus = pvStackstatus;
        }

        public string Identifier { get; private set; }

        public PWStackStatusResult StackStatus { get; private set; }
    }
}
