/*
 * Describes one device on a bus by its one-byte address, an untyped type value and an optional
 * name; every constructor passes to the three-argument one, leaving omitted values at 0 or null.
 */
using System;

namespace Valnelix.ExternalDevices {
    public class ExternalDeviceReference {
        public string Name { get; set; }
        public object Type { get; set; }
        public byte BusAddress { get; set; }

        public ExternalDeviceReference() : this(0, null, null) {            
        }

        public ExternalDeviceReference(byte busAddress)
            : this(busAddress, null, null) {          
        }

        public ExternalDeviceReference(byte busAddress, object type)
            : this(busAddress, type, null) {         
        }

        public ExternalDeviceReference(byte busAddress, object type, string name) {
            this.BusAddress = busAddress;
            this.Type = type;
            this.Name = name;         
        }
    }
}
