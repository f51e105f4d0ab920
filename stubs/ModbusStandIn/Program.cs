// Console start of the Modbus-TCP meter stand-in (see ModbusMeterStandIn.cs):
//   mono ModbusStandIn.exe <port> <register>=<value> ...
// register and value are decimal or 0x-hex 16-bit numbers; a value above 0xFFFF fills two
// registers (high word first). It serves on 127.0.0.1 until stopped (Ctrl+C).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Stubs.ModbusStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: ModbusStandIn.exe <port> <register>=<value> ...");
                return 1;
            }

            var registers = new Dictionary<ushort, ushort>();
            for (int i = 1; i < args.Length; i++)
            {
                string[] part = args[i].Split('=');
                ushort register = (ushort)ParseNumber(part[0]);
                uint value = ParseNumber(part[1]);
                if (value > 0xFFFF)
                    ModbusMeterStandIn.SetUInt32(registers, register, value);
                else
                    registers[register] = (ushort)value;
            }

            using (var standIn = new ModbusMeterStandIn(registers))
            {
                standIn.Start(int.Parse(args[0]));
                Console.WriteLine("Modbus-TCP meter stand-in on 127.0.0.1:{0}, {1} registers.", standIn.Port, registers.Count);
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
            return 0;
        }

        private static uint ParseNumber(string text)
        {
            text = text.Trim();
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                return uint.Parse(text.Substring(2), NumberStyles.AllowHexSpecifier);
            return uint.Parse(text);
        }
    }
}
