using System;
using System.Text;
using System.Collections.ObjectModel;

using Valnelix.IO.DataTypes;

namespace Valnelix.IO.Utilities
{
    /// <summary>
    /// Provides methods to calculate values for and with the <see cref="Valnelix.IO.DataTypes.PWPortMask"/> enumeration.
    /// </summary>
    public static class PortMaskCalculator
    {
        /// <summary>
        /// Determines whether the specified port number is active.
        /// </summary>
        /// <param name="portNumber">The port number.</param>
        /// <param name="portMask">The port mask.</param>
        /// <returns>true if specified port is active; otherwise, false.</returns>
        public static bool IsPortActive(byte portNumber, PWPortMask portMask)
        {
            // Valid port numbers run from 1 to the enum name count minus 1; the minus 1 leaves out
            // None, so every member is assumed to be a single port bit.
            if (portNumber < 1 || portNumber > Enum.GetNames(typeof(PWPortMask)).Length - 1)
            {
                throw new ArgumentOutOfRangeException("portNumber", "Specified portnumber is not valid");
            }
            
            //Calculate with the power 2 method
            byte lvTempNumber = (byte)(portNumber - 1);
            // Port n maps to bit n - 1, e.g. port 3 gives 0b100.
            ulong lvPowerPort = (1uL << lvTempNumber);
            
            // The test needs the bit to be set in the mask; other bits in the mask do not matter.
            return ((lvPowerPort & (ulong)portMask) == lvPowerPort);
        }

        /// <summary>
        /// Determines whether the specified port is active.
        /// </summary>
        /// <param name="port">The port.</param>
        /// <param name="portMask">The port mask.</param>
        /// <returns>true if the specified port is active; otherwise, false.</returns>
        public static bool IsPortActive(PWPortMask port, PWPortMask portMask)
        {
            // IsDefined rejects combined masks that are not named members, so a combination of
            // ports returns false here.
            return Enum.IsDefined(typeof(PWPortMask), port) &&
                (port & portMask) == port;
        }

        /// <summary>
        /// Calculates a collection of active ports for the specified port mask.
        /// </summary>
        /// <param name="portMask">The port mask.</param>
        /// <returns>Collection of active ports.</returns>
        public static Collection<PWPortMask> ActivePorts(PWPortMask portMask)
        {
            Collection<PWPortMask> result = new Collection<PWPortMask>();
            // Ports are scanned from bit 0 upwards, so the collection is in ascending port order.
            for (int i = 1; i <= Enum.GetNames(typeof(PWPortMask)).Length - 1; i++)
            {
                ulong lvPow = (1uL << i - 1);
                if ((lvPow & (ulong)portMask) == lvPow)
                {
                    // Each found bit is cast back to the enum as a single-port value.
                    result.Add((PWPortMask)lvPow);
                }
            }
            return result;
        }

        /// <summary>
        /// Calculates a collection of active port numbers for the specified port mask.
        /// </summary>
        /// <param name="portMask">The port mask.</param>
        /// <returns>Collection of active port numbers.</returns>
        public static Collection<byte> ActivePortNumbers(PWPortMask portMask)
        {
            Collection<byte> result = new Collection<byte>();
            for (int i = 1; i <= Enum.GetNames(typeof(PWPortMask)).Length - 1; i++)
            {
                ulong lvPow = (1uL << i - 1);
                if ((lvPow & (ulong)portMask) == lvPow)
                {
                    // The stored number is one-based, the same numbering that IsPortActive(byte,
                    // ...) accepts.
                    result.Add((byte)i);
                }
            }
            return result;
        }

        /// <summary>
        /// Calculates the port mask for a set of port enum values.
        /// </summary>
        /// <param name="ports">Array of PWPortMask values.</param>
        /// <returns>A PWPortMask with port bits set.</returns>
        public static PWPortMask SetPorts(params PWPortMask[] ports)
        {
            PWPortMask result = PWPortMask.None;
            for (int i = 0; i < ports.Length; i++)
            {
                // Duplicate ports are harmless because OR is idempotent; an empty array gives
                // None.
                result |= ports[i];
            }
            return result;
        }

        /// <summary>
        /// Calculates the port mask for a set of port numbers.
        /// </summary>
        /// <param name="ports">Array of port numbers.</param>
        /// <returns>A PWPortMask with port bits set.</returns>
        public static PWPortMask SetPorts(params byte[] ports)
        {
            PWPortMask result = PWPortMask.None;
            for (int i = 0; i < ports.Length; i++)
            {
                // An invalid port throws before any result is returned, so no partial mask leaks
                // out.
                if (ports[i] < 1 || ports[i] > Enum.GetNames(typeof(PWPortMask)).Length - 1)
                {
                    throw new ArgumentOutOfRangeException(string.Format("Port {0} is invalid", ports[i]));
                }

                // 1L is shifted and cast to UInt64, matching the bit layout used by IsPortActive.
                result = (PWPortMask)((UInt64)result | (UInt64)(1L << ports[i] - 1));
            }
            return result;
        }

        /// <summary>
        /// Converts the portmask to a 11 bit string representation.
        /// </summary>
        /// <param name="portMask">The port mask.</param>
        /// <returns>Bit string of port mask.</returns>
        public static string ToString(PWPortMask portMask)
        {
            StringBuilder result = new StringBuilder();
            // The highest port is written first, so the leftmost character is the highest port and
            // the rightmost is port 1; the length follows the enum member count.
            for (int i = Enum.GetNames(typeof(PWPortMask)).Length - 1; i >=1 ; i--)
            {
                if (IsPortActive((byte)i, portMask))
                {
                    result.Append("1");
                }
                else
                {
                    result.Append("0");
                }
            }
            return result.ToString();
        }
    }
}
