/*
 * Builds a high-priority GET_LOG_DATA request for one log buffer of a module. The block number is
 * derived from the log index. A readable command name, which includes the appliance when the
 * module has one, is set only when module or error tracing is on.
 */
using Valnelix.Util;
using Valnelix.IO;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Utilities;
using Valnelix.IO.Results;
using Valnelix.Dal;
using Valnelix.Core.Threads;


namespace Valnelix.Core.Commands
{
    #region Log Data Command

    /// <summary>
    /// Queries a specified logbuffer from a node.
    /// </summary>
    internal class LogDataCommand : ApiCommand
    {
        #region vars

        internal ushort LogIndex;
        internal ushort BlockNr;
        #endregion

        #region methods

        internal LogDataCommand(PWModule mod, ushort logindex)
            : base(APICOMMAND.GET_LOG_DATA, mod)
        {
            LogIndex = logindex;
            Priority = PWRequestPriority.High;

            // The block number is the log index times four, cut to 16 bits. Index 3 gives block
            // 12, and indexes of 16384 and above wrap around, so 16384 gives 0.
            BlockNr = (ushort)(logindex << 2);

            if (Settings.PWSettings.TraceModules || Settings.PWSettings.TraceErrors)
            {
                if (mod.ApplianceId > 0)
                {
                    Name = string.Format("GET_LOG_DATA({0}) '[{1}] {2}'", logindex, Module.Name, Module.Appliance.Name);
                }
                else
                {
                    Name = string.Format("GET_LOG_DATA({0}) '[{1}]'", logindex, Module.Name);
                }
            }
        }

        #endregion
    }

    #endregion

}
