/*
 * Holds the parsed stack status: the stack-up flag, the PAN ids, the MAC and version of the
 * answering module, and a MAC derived from the extended PAN id.
 */
using System;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Results
{
    public class PWStackStatusResult : PWCommandResult
    {
        public Boolean StackIsUp { get; private set; }
        public UInt64 ExtPanId { get; private set; }

        public UInt64 NCMacId
        {
            get
            {              
                // The extended PAN id is written as hex, and its first two characters are forced
                // to "00". For example, if the helper gives all 16 digits, 0x12AB000000000001
                // becomes 0x00AB000000000001, clearing the top byte. Values already starting with
                // "00" are returned unchanged.
                var lvConvertToHex = ExtPanId.UInt64ToHexString();
                if (!lvConvertToHex.StartsWith("00", StringComparison.Ordinal))
                {
                    lvConvertToHex = "00" + lvConvertToHex.Substring(2);
                    return lvConvertToHex.HexStringToUInt64();
                }
                return ExtPanId;
            }
        }

        public UInt16 PanId { get; private set; }
        public UInt64 MCMacId { get; private set; }

        public PWComplexVersion MCVersion { get; private set; }

        internal PWStackStatusResult(PWComplexVersion pvMCVersion, UInt64 pvMC_MACID, Boolean pvStackIsUP, UInt64 pvExtPanID, UInt16 pvPanId)
        {
            MCMacId = pvMC_MACID;
            StackIsUp = pvStackIsUP;
            ExtPanId = pvExtPanID;
            PanId = pvPanId;
            MCVersion = pvMCVersion;
        }
    }
}
