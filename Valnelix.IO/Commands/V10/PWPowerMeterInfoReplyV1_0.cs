/*
 * Decodes a power-meter info reply into watt figures. The payload is split into a MAC id, two
 * 16-bit pulse counts and a 32-bit value, and the MAC selects the module from the network
 * interface. For NR, NC or StealthZE modules whose specialised interface is a PWNRInterface with a
 * calibration, both counts become watts and are stored in Result together with the 32-bit value.
 * The constructor only keeps its two arguments, so ParseData must run before Result is read. In
 * any other case Result stays unset and no received MAC is recorded.
 */
namespace Valnelix.IO.Commands.V10
{
    using System;
    using Valnelix.IO.Commands.Interfaces;
    using Valnelix.IO.Commands.Interfaces.Receivable;
    using Valnelix.IO.DataTypes;
    using Valnelix.IO.Network;
    using Valnelix.IO.Protocols.Interfaces;
    using Valnelix.IO.Results;
    using Valnelix.IO.Utilities;

    internal class PWPowerMeterInfoReplyV1_0 : IPowerMeterInfoReply 
    {
        #region Constructors
        public PWPowerMeterInfoReplyV1_0(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
        {
            NetworkInterface = pvNetworkInterface;
            ReceivedProtocol = pvReceivedProtocol;
        }
        #endregion

        #region IReceivableCommand Members

        public PWPowerMeterInfoResult Result { get; private set; }

        public IReceivedProtocol ReceivedProtocol { get; private set; }

        public void ParseData()
        {
            // The initial values only fix the type and order of the parsed fields: a UInt64 MAC,
            // two UInt16 pulse counts and a UInt32. The returned array is read back with exactly
            // these casts, so changing one side means changing the other.
            object[] candidateReturnValue = { UInt64.MinValue, UInt16.MinValue, UInt16.MinValue, UInt32.MinValue };
            candidateReturnValue = PWCommandFactory.Instance.ParseData(ReceivedProtocol.Data, candidateReturnValue);

            var module = NetworkInterface.GetModuleByMacId((UInt64)candidateReturnValue[0]);
            
            if (module.ModuleType == PWModuleType.NR
                || module.ModuleType == PWModuleType.NC
                || module.ModuleType == PWModuleType.StealthZE)
            {
                if (module.Specialized != null && module.Specialized is PWNRInterface)
                {
                    var targetModuleNR = (PWNRInterface)module.Specialized;
                    if (targetModuleNR.Calibration == null)
                    {
                        // Without a calibration no watt value can be computed, so parsing stops
                        // and Result keeps its previous value, which is null right after
                        // construction.
                        return;
                    }

                    double correctedPulses = 0;
               

                    // Each pulse count is corrected with the module calibration from its own
                    // sample span (one or eight seconds) to an hourly figure, then converted to
                    // watts.
                    correctedPulses = CalcPulses.CorrectPulses((UInt16)candidateReturnValue[1],
                                                               PowerConsumptionTimeSpan.OneSecond,
                                                               PowerConsumptionTimeSpan.OneHour, targetModuleNR.Calibration);

                    var watt1 = CalcPulses.CorrectedPulsesToWatt(correctedPulses);

                    correctedPulses = CalcPulses.CorrectPulses((UInt16)candidateReturnValue[2],
                                                               PowerConsumptionTimeSpan.EightSeconds,
                                                               PowerConsumptionTimeSpan.OneHour, targetModuleNR.Calibration);
                    
                    var watt8 = CalcPulses.CorrectedPulsesToWatt(correctedPulses);

                    // The fourth argument is always 0; only the first three values come from this
                    // reply.
                    Result = new PWPowerMeterInfoResult(watt1, watt8, (UInt32)candidateReturnValue[3], 0);
                    // The MAC is written back only on this path, after Result has been built.
                    ReceivedProtocol.ReceivedMac = (UInt64)candidateReturnValue[0];
                }
            }
        }

        public PWNetworkInterface NetworkInterface { get; private set; }

        public string CommandNumber
        {
            // Looked up from the protocol definition by interface type on every read, not stored
            // in this class.
            get { return ProtocolDefinition.Instance.GetCommandNumberFromInterface(typeof(IPowerMeterInfoReply)); }
        }

        #endregion

        #region IVersionable Members

        public PWSimpleVersion Version { get { return new PWSimpleVersion(1, 0); } }

        #endregion
    }
}
