/*
 * PWZECmdEntry is one command entry for a node, identified by index and mac, holding seven
 * byte-sized fields. It can be built from those values directly or parsed from a 14-character hex
 * string of seven two-digit fields. ToString writes the mac followed by the same seven fields as
 * lowercase hex pairs, so the text after the mac is exactly what the string constructor accepts.
 */
namespace Valnelix.Util
{
    public class PWZECmdEntry
    {
        public int index;
        public string mac;
        public byte data;
        public byte dataMask;
        public byte status;
        public byte statusMask;
        public byte delay;
        public byte portId;
        public byte broadcastStatus;

        public PWZECmdEntry(int pindex, string pmac, byte pdata, byte pdataMask, byte pstatus, byte pstatusMask, byte pdelay, byte pportId, byte pbroadcastStatus)
        {
            this.index = pindex;
            this.mac = pmac;
            this.data = pdata;
            this.dataMask = pdataMask;
            this.status = pstatus;
            this.statusMask = pstatusMask;
            this.delay = pdelay;
            this.portId = pportId;
            this.broadcastStatus = pbroadcastStatus;
        }

        public PWZECmdEntry(int pindex, string pmac, string entry)
        {
            this.index = pindex;
            this.mac = pmac;
            // Any other length leaves all seven byte fields at zero while index and mac are still
            // set. For example, "01ff0200050301" gives data 0x01, dataMask 0xff, status 0x02,
            // statusMask 0x00, delay 0x05, portId 0x03 and broadcastStatus 0x01.
            if (entry.Length != 14)
                return;
            // Each field is two characters at offsets 0, 2, 4 … 12. The cast to byte keeps only
            // the low eight bits of the parsed value.
            this.data = (byte)PWBin.HexStringToUInt32(entry.Substring(0, 2));
            this.dataMask = (byte)PWBin.HexStringToUInt32(entry.Substring(2, 2));
            this.status = (byte)PWBin.HexStringToUInt32(entry.Substring(4, 2));
            this.statusMask = (byte)PWBin.HexStringToUInt32(entry.Substring(6, 2));
            this.delay = (byte)PWBin.HexStringToUInt32(entry.Substring(8, 2));
            this.portId = (byte)PWBin.HexStringToUInt32(entry.Substring(10, 2));
            this.broadcastStatus = (byte)PWBin.HexStringToUInt32(entry.Substring(12, 2));
        }

        private string _string;

        public override string ToString()
        {
            // The string is built once and cached, so changing a field after the first ToString
            // call is not reflected in later results.
            if (string.IsNullOrEmpty(this._string))
                this._string = string.Format("{0}{1:x2}{2:x2}{3:x2}{4:x2}{5:x2}{6:x2}{7:x2}",
                    mac, data, dataMask, status, statusMask, delay, portId, broadcastStatus);
            return this._string;
        }
    }
}
