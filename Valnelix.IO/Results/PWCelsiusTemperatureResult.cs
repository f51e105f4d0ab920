/*
 * Holds one temperature value read over I2C and converts its raw value with a rule per kind. The
 * constructor fixes the kind. ParseResultData reads ResponseData as hex, four characters for
 * ambient and valve and two for the other kinds. Temperature then scales the raw value by the rule
 * for that kind. Bad input leaves RawTemperature at 0 and marks a parse error.
 */
using System;
using Valnelix.IO.Utilities;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;
using Valnelix.IO.DataTypes;

namespace Valnelix.IO.Results {
    public class PWCelsiusTemperatureResult : PWBaseI2CDataResult {

        public enum TemperatureType {
            Ambient,
            Valve,
            Override,
            DeltaThreshold,
            Offset
        }

        public UInt16 RawTemperature { get; private set; }

        public TemperatureType Type { get; private set; }

        public double Temperature {
            get {
                switch (Type) {
                    case TemperatureType.Offset:
                        // Offset is signed: the low byte is reinterpreted, so raw 0xF6 (246)
                        // becomes -10 and gives -1.0.
                        sbyte i = (sbyte)(RawTemperature);
                        return ((double)i) / 10;
                    case TemperatureType.Override:
                        // Override adds 4 after scaling: raw 200 gives 24.0.
                        return ((double)RawTemperature / 10.0) + 4;
                    case TemperatureType.DeltaThreshold:
                    case TemperatureType.Ambient:
                    case TemperatureType.Valve:
                        // Plain tenths: raw 0x00FA (250) gives 25.0.
                        return ((double)RawTemperature / 10.0);
                    default:
                        return ((double)RawTemperature / 10.0);
                }
            }
        }

        internal PWCelsiusTemperatureResult(TemperatureType pvType, PWCommandResultHandler pvResultHandler)
            : base(pvResultHandler) {
            Type = pvType;
        }

        protected override void ParseResultData() {
            switch (Type) {
                case TemperatureType.Ambient:
                case TemperatureType.Valve:
                    // Needs exactly four hex characters; anything else falls through to the
                    // parse-error path.
                    if (!String.IsNullOrEmpty(ResponseData) && ResponseData.Length == 4) {
                        // Valid data
                        try {
                            // A non-hex string throws here, and the catch sends it on to the
                            // parse-error path.
                            RawTemperature = Convert.ToUInt16(ResponseData, 16);
                            return;
                        }
                        catch (Exception) {
                            // Do nothing - Catch and ignore
                        }
                    }
                    break;
                case TemperatureType.Override:
                case TemperatureType.DeltaThreshold:
                case TemperatureType.Offset:
                    // These kinds are one byte, so exactly two hex characters.
                    if (!String.IsNullOrEmpty(ResponseData) && ResponseData.Length == 2) {
                        // Valid data
                        try {
                            RawTemperature = Convert.ToByte(ResponseData, 16);
                            return;
                        }
                        catch (Exception) {
                            // Do nothing - Catch and ignore
                        }
                    }
                    break;
            }

            // Reached only on invalid input, because a successful parse returns early.
            MSPResult = MSP_Result.Parse_Error;
            RawTemperature = 0;
        }
    }

}
