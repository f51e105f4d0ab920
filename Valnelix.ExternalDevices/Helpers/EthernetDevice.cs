/*
 * Plain settings holder for a device reached over TCP and the ModBus devices behind it. The
 * constructor defaults Port to 502, the standard Modbus TCP port, SocketTimeout to 10, Mode to
 * "RTU", Model to empty and the device list to empty, and leaves Guid, ModelGuid, Remarks and Host
 * null.
 */
using System;
using System.Collections.Generic;

namespace Valnelix.ExternalDevices.Helpers
{
    /// <summary>
    /// Describes the settings of an ModBus device that can be (dis)connected through a tcp interface
    /// </summary>
    public class EthernetDevice
    {
        public string Guid { get; set; }
        public string Model { get; set; }
        public string ModelGuid { get; set; }
        public string Name { get; set; }
        public string Remarks { get; set; }
        public string Host { get; set; }
        public Int32 Port { get; set; }
        public Int32 SocketTimeout { get; set; }
        public string Mode { get; set; }
        public List<ModBusDevice> ModBusDevices { get; set; }

        public EthernetDevice(string name) : base()
        {
            Name = name;
            Model = "";
            Port = 502;
            SocketTimeout = 10;
            Mode = "RTU";
            ModBusDevices = new List<ModBusDevice>();
        }
    }
}
