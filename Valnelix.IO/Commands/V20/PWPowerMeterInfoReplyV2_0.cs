/*
 * Turns a power meter info reply into a result holding two wattages and two counters. ParseData
 * checks the payload length and unpacks the payload by a typed template through the command
 * factory. It then finds the sending module by MAC. For NR, NC or StealthZE modules that have an
 * NR specialisation and a calibration, it corrects the one-second and eight-second pulse counts
 * with that calibration and converts them to watts. A wrong length or an unknown module is written
 * to the log and to the sent command, and that command's state becomes Error.
 */
namespace Valnelix.IO.Commands.V20
{
    using System;
    using Valnelix.IO.Commands.Interfaces.Receivable;
    using Valnelix.IO.DataTypes;
    using Valnelix.IO.Network;
    using Valnelix.IO.Protocols.Interfaces;
    using Valnelix.IO.Results;
    using Valnelix.IO.Utilities;

    internal class PWPowerMeterInfoReplyV2_0 : IPowerMeterInfoReply 
    {
        #region Properties (5) 

        public PWPowerMeterInfoResult Result { get; protected set; }
        public IReceivedProtocol ReceivedProtocol { get; private set; }

        #endregion

        #region Constructors (1) 

        public PWPowerMeterInfoReplyV2_0(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
        { 
            this.NetworkInterface = pvNetworkInterface;
            this.ReceivedProtocol = pvReceivedProtocol;
        }

        #endregion

        #region Methods (1) 

        // Public Methods (1) 

        public virtual void ParseData()
        {
            // The payload must be exactly 40 characters, which equals the template's widths
            // counted in hex digits: 16 for the ulong, 4 for each short and 8 for each UInt32.
            if (ReceivedProtocol.Data.Length != 40)
            {
                this.NetworkInterface.LogMessage("Invalid data length", PWMessageType.IOException);
                this.ReceivedProtocol.SentCommand.ErrorMessage = "Invalid data length";
                this.ReceivedProtocol.SentCommand.RequestProtocol.CommandState = PWCommandState.Error;
                return;
            }

            // The boxed zero values give the factory the type of each field in order: the MAC, the
            // one-second pulses, the eight-second pulses and two 32-bit values that go unchanged
            // into the result.
            object[] parsedData = new object[] { (ulong)0, (short)0, (short)0, (UInt32)0, (UInt32)0 };
            parsedData = PWCommandFactory.Instance.ParseData(this.ReceivedProtocol.Data, parsedData);

            PWModuleInterface targetModule = this.NetworkInterface.GetModuleByMacId((ulong)parsedData[0]);

            if (targetModule == null)
            {
                this.ReceivedProtocol.NetworkInterface.LogMessage("Powermeterinfo received from unkown or deleted module", PWMessageType.IOException);
                this.ReceivedProtocol.SentCommand.ErrorMessage = "Result from unknown or deleted module";
                this.ReceivedProtocol.SentCommand.RequestProtocol.CommandState = PWCommandState.Error;
                return;
            }

            // Any other module type, a module without an NR specialisation, or one without a
            // calibration leaves Result unset and the command state untouched, and nothing is
            // logged.
            if (targetModule.ModuleType == PWModuleType.NR || targetModule.ModuleType == PWModuleType.NC || targetModule.ModuleType == PWModuleType.StealthZE)
            {
                if ((targetModule.Specialized != null) && (targetModule.Specialized is PWNRInterface))
                {
                    PWNRInterface targetModuleNR = (PWNRInterface)targetModule.Specialized;

                    if (targetModuleNR.Calibration == null)
                    {
                        return;
                    }

                    double correctedPulses = 0;

                    // Each pulse count is corrected from its own span (one or eight seconds) to a
                    // one-hour basis before conversion to watts.
                    correctedPulses = CalcPulses.CorrectPulses((short)parsedData[1], PowerConsumptionTimeSpan.OneSecond, PowerConsumptionTimeSpan.OneHour, targetModuleNR.Calibration);
                    double watt1 = CalcPulses.CorrectedPulsesToWatt(correctedPulses);

                    correctedPulses = CalcPulses.CorrectPulses((short)parsedData[2], PowerConsumptionTimeSpan.EightSeconds, PowerConsumptionTimeSpan.OneHour, targetModuleNR.Calibration);
                    double watt8 = CalcPulses.CorrectedPulsesToWatt(correctedPulses);

                    this.Result = new PWPowerMeterInfoResult(watt1, watt8, (UInt32)parsedData[3], (UInt32)parsedData[4]);
                    // ReceivedMac is set only here, after the result has been built.
                    this.ReceivedProtocol.ReceivedMac = (ulong)parsedData[0];
                }
            }
        }
        #endregion

        #region IPowerMeterInfoReply Members


        public PWNetworkInterface NetworkInterface { get; private set; }

        #endregion

        #region ICommand Members

        public string CommandNumber
        {
            // The number is looked up from the reply interface each time rather than stored, so it
            // follows the protocol definition's mapping.
            get { return ProtocolDefinition.Instance.GetCommandNumberFromInterface(typeof(IPowerMeterInfoReply)); }
        }

        /// <summary>Implemented to comply with the <seealso cref="ICommand"/> interface</summary>
        public virtual PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(2, 0); }
        }
        #endregion
    }
}
