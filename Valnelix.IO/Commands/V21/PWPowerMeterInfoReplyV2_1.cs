/*
 * Decodes a version 2.1 power meter info reply into watt readings for one module. The payload
 * length must be 40, and a shared factory splits it into a MAC id, two signed pulse counts and two
 * unsigned values. The MAC selects the module, and only NR, NC or StealthZE modules with a
 * calibrated PWNRInterface get a result. Each pulse count is calibrated, scaled to an hourly rate
 * and turned into watts by CalcPulses, then stored in a PWPowerMeterInfoResult.
 */
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;
using Valnelix.IO.Utilities;
using Valnelix.IO.Commands.V20;

namespace Valnelix.IO.Commands.V21
{
    class PWPowerMeterInfoReplyV2_1: PWPowerMeterInfoReplyV2_0
    {
        public PWPowerMeterInfoReplyV2_1(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol) :
                base(pvNetworkInterface, pvReceivedProtocol)
        {
        }

        public override void ParseData()
        {
            // Any other length logs the fault, sets the sent command to Error and returns before
            // parsing, so Result stays unset.
            if (ReceivedProtocol.Data.Length != 40)
            {
                NetworkInterface.LogMessage("Invalid data length", PWMessageType.IOException);
                ReceivedProtocol.SentCommand.ErrorMessage = "Invalid data length";
                ReceivedProtocol.SentCommand.RequestProtocol.CommandState = PWCommandState.Error;
                return;
            }

            // The template array sets the type and order of the fields read from Data: MAC id,
            // one-second pulse count, eight-second pulse count, then two unsigned values passed to
            // the result unchanged.
            object[] lvList = PWCommandFactory.Instance.ParseData(
                ReceivedProtocol.Data,
                new object[] { (ulong)0, (short)0, (short)0, (uint)0, (uint)0 });

            PWModuleInterface lvModule = NetworkInterface.GetModuleByMacId((ulong)lvList[0]);
            // A MAC that matches no known module fails the command rather than returning a result
            // for it.
            if (lvModule == null)
            {
                NetworkInterface.LogMessage("Powermeter info of invalid module received", PWMessageType.IOException);
                ReceivedProtocol.SentCommand.ErrorMessage = "Result from unknown or deleted module";
                ReceivedProtocol.SentCommand.RequestProtocol.CommandState = PWCommandState.Error;
                return;
            }
            // Other module types, or a module without a PWNRInterface specialization, fall through
            // with neither a Result nor an error state.
            if (lvModule.ModuleType == PWModuleType.NR || lvModule.ModuleType == PWModuleType.NC ||
                lvModule.ModuleType == PWModuleType.StealthZE)
            {
                if (lvModule.Specialized != null && lvModule.Specialized is PWNRInterface)
                {
                    PWNRInterface lvModuleSpecialized = (PWNRInterface) lvModule.Specialized;
                    if (lvModuleSpecialized.Calibration == null)
                    {
                        // powermeter is disabled during calibration
                        return;
                    }

                    double current1;
                    double current8;
                    double watt1;
                    double watt8;

                    current1 = 0;
                    // The one-second count is corrected with the module's calibration and scaled
                    // from a one-second window to one hour before the watt conversion.
                    current1 = CalcPulses.CorrectPulses((short)lvList[1],
                        PowerConsumptionTimeSpan.OneSecond,
                        PowerConsumptionTimeSpan.OneHour,
                        lvModuleSpecialized.Calibration);
                    watt1 = CalcPulses.CorrectedPulsesToWatt(current1);

                    // The eight-second count goes through the same correction, measured over an
                    // eight-second window.
                    current8 = CalcPulses.CorrectPulses((short)lvList[2],
                        PowerConsumptionTimeSpan.EightSeconds,
                        PowerConsumptionTimeSpan.OneHour,
                        lvModuleSpecialized.Calibration);
                    watt8 = CalcPulses.CorrectedPulsesToWatt(current8);

                    Result = new PWPowerMeterInfoResult(
                        watt1,
                        watt8,
                        (uint)lvList[3],
                        (uint)lvList[4]);

                    // ReceivedMac is set only on this success path, after Result has been built.
                    ReceivedProtocol.ReceivedMac = (ulong)lvList[0];
                }
            }
        }

        public override PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(2, 1); }
        }
    }
}
