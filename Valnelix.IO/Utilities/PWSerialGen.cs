namespace Valnelix.IO.Utilities
{
    using System;

    /// <summary>Generates the serial id to be placed in the serial protocols field of the command</summary>
    internal static class PWSerialGen
    {
        private static Object _Lock = new Object();

        private static UInt64 _LastSerialNr;

        /// <summary>Generates a new uniqueserial</summary>
        /// <returns>Returns a value unique within the system instance</returns>
        public static UInt64 getNextSerial()
        {
            UInt64 result;

            // The lock keeps the increment and read together so concurrent callers get distinct
            // values.
            lock (_Lock)
            {
                // Counts 1, 2, 3 and so on; the modulo returns to 1 after the maximum, so 0 is
                // never handed out.
                _LastSerialNr = (_LastSerialNr % UInt64.MaxValue) + 1;
                result = _LastSerialNr;
            }

            return result;
        }
    }
}
