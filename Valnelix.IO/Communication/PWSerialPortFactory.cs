/*
 * Creates serial interface objects by matching a port name against registered lowercase prefixes.
 * The registry is filled lazily with "com" and "/", both mapped to PWSerialPortInterface. Register
 * adds or replaces a mapping, and passing a null type removes it. GetSerialInterface builds the
 * matching type by reflection and records the result in _openPorts under the identifier as given.
 */
using Valnelix.IO.Network;
using System;
using System.Collections.Generic;
using System.IO;

namespace Valnelix.IO.Communication
{
    public static class PWSerialPortFactory
    {
        private static void Init()
        {
            if (_reg != null)
            {
                return;
            }

            _reg = new Dictionary<string, Type>();

            Register("com", typeof(PWSerialPortInterface));
            // Under Mono serial ports are device paths such as /dev/ttyUSB0, which is also what
            // SerialPort.GetPortNames returns there.
            Register("/", typeof(PWSerialPortInterface));
        }

        public static void Register(string pvPrefix, Type pvType)
        {
            // Init runs first so the default entries exist and this call can override or remove
            // them.
            Init();
            pvPrefix = pvPrefix.ToLower();
            if (_reg.ContainsKey(pvPrefix))
            {
                _reg.Remove(pvPrefix);
            }

            if (pvType == null)
            {
                return;
            }

            _reg.Add(pvPrefix, pvType);

        }


        internal static PWAbstractSerialInterface GetSerialInterface(string pvPortIdentifier, PWNetworkInterface pvNetworkInterface)
        {
            Init();
            string id = pvPortIdentifier.ToLower();
            object Result = null;

            Type td = null;

            // The first key in dictionary enumeration order that prefixes the lowercased name
            // wins; "COM3" becomes "com3" and matches "com".
            foreach (string prefix in _reg.Keys)
            {
                if (id.StartsWith(prefix))
                {
                    td = _reg[prefix];
                    break;
                }
            }

            if (td == null)
            {
                throw new IOException("Unknown port type: " + id);
            }

            // The type needs a constructor that takes the original-case identifier and the network
            // interface.
            Result = Activator.CreateInstance(td, pvPortIdentifier, pvNetworkInterface);

            _openPorts[pvPortIdentifier] = Result as PWAbstractSerialInterface;

            return Result as PWAbstractSerialInterface;
        }

        private static Dictionary<string, PWAbstractSerialInterface> _openPorts = new Dictionary<string, PWAbstractSerialInterface>();

        private static Dictionary<string, Type> _reg = null;
    }
}
