/*
 * Holds a data header, its records and whether another frame follows; Records stays null until
 * assigned.
 */
using System.Collections.Generic;

namespace Valnelix.ExternalDevices.Protocols.MeterBus {
    public class DataFrame {
        public DataHeader Header { get; set; }
        public List<DataRecord> Records { get; set; }

        public bool HasNextFrame { get; set; }

        public DataFrame() {
        }
    }
}
