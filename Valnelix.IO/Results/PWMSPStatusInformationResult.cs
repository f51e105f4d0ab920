/*
 * Result object pairing a module with the bootload status flags it reported; only code in this
 * assembly can create it.
 */
namespace Valnelix.IO.Results
{
    using DataTypes.MSPBootload;
    using Network;

    public class PWMSPStatusInformationResult : PWCommandResult
    {
        internal PWMSPStatusInformationResult(PWModuleInterface pvModule, BootloadStatusFlags pvStatus)
        {
            this.Module = pvModule;
            this.Status = pvStatus;
        }

        public PWModuleInterface Module { get; private set; }
        public BootloadStatusFlags Status { get; private set; }
    }
}
