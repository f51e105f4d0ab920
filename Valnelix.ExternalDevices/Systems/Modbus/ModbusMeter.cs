/*
 * A meter addressed by a one-byte bus address, which the second constructor sets and which
 * otherwise stays zero.
 */
namespace Valnelix.ExternalDevices.Systems.Modbus {
    public class ModbusMeter : ExternalMeter {
        public byte BusAddress { get; protected set; }

        public ModbusMeter(string guid)
            : base(guid) {
        }

        public ModbusMeter(string guid, byte busaddress) : base(guid) {
            this.BusAddress = busaddress;
        }
    }
}
