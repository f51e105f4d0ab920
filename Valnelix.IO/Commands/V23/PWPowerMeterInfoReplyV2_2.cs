/*
 * Decodes a version 2.2 power meter info reply. It follows the same steps as the 2.1 parser, but
 * the payload length must be 44 and it carries an extra trailing ushort that stretches both
 * measurement windows. The window lengths and the one-hour target are passed to CalcPulses as
 * plain seconds instead of PowerConsumptionTimeSpan values.
 */
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;
using Valnelix.IO.Utilities;
using Valnelix.IO.Commands.V21;

namespace Valnelix.IO.Commands.V23
{
    class PWPowerMeterInfoReplyV2_2: PWPowerMeterInfoReplyV2_1
    {
        public PWPowerMeterInfoReplyV2_2(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol) :
                base(pvNetworkInterface, pvReceivedProtocol)
        {
        }

        /// <summary>
        /// Replaces the inherited parsing completely; base.ParseData is never called, so the length
        /// check and field layout here are the only ones applied.
        /// </summary>
        public override void ParseData()
        {
            if (ReceivedProtocol.Data.Length != 44)
            {
                NetworkInterface.LogMessage("Invalid data length", PWMessageType.IOException);
                ReceivedProtocol.SentCommand.ErrorMessage = "Invalid data length";
                ReceivedProtocol.SentCommand.RequestProtocol.CommandState = PWCommandState.Error;
                return;
            }

            object[] lvList = PWCommandFactory.Instance.ParseData(
                ReceivedProtocol.Data,
                new object[] { (ulong)0, (short)0, (short)0, (uint)0, (uint)0, (ushort)0 });

            PWModuleInterface lvModule = NetworkInterface.GetModuleByMacId((ulong)lvList[0]);
            if (lvModule == null)
            {
                NetworkInterface.LogMessage("Powermeter info of invalid module received", PWMessageType.IOException);
                ReceivedProtocol.SentCommand.ErrorMessage = "Result from unknown or deleted module";
                ReceivedProtocol.SentCommand.RequestProtocol.CommandState = PWCommandState.Error;
                return;
            }
            // Unmatched module types, or a missing PWNRInterface, end without a Result or an error
            // state.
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
                    double corr;

                    current1 = 0;
                    // The correction is the last field divided by 46875.0. A value of 0 keeps the
                    // windows at 1 and 8 seconds, and a value of 46875 adds one second, giving 2
                    // and 9 seconds.
                    corr = (ushort)lvList[5] / 46875.0;
                    // The measured window is 1 + corr seconds, rescaled to 3600 seconds (one hour)
                    // with the module's calibration.
                    current1 = CalcPulses.CorrectPulses((short)lvList[1],
                        1 + corr,
                        3600.0,
                        lvModuleSpecialized.Calibration);
                    watt1 = CalcPulses.CorrectedPulsesToWatt(current1);

                    // The eight-second count uses the same correction added to its eight-second
                    // window.
                    current8 = CalcPulses.CorrectPulses((short)lvList[2],
                        8 + corr,
                        3600.0,
                        lvModuleSpecialized.Calibration);
                    watt8 = CalcPulses.CorrectedPulsesToWatt(current8);

                    Result = new PWPowerMeterInfoResult(
                        watt1,
                        watt8,
                        (uint)lvList[3],
                        (uint)lvList[4]);

                    ReceivedProtocol.ReceivedMac = (ulong)lvList[0];
                }
            }
        }

        public override PWSimpleVersion Version
        {
            // Reports 2.2 as this handler's version, while the 2.1 class it derives from reports
            // 2.1.
            get { return new PWSimpleVersion(2, 2); }
        }
    }
}
