/*
 * Bundles a command's tag, part position, retry count, state, result and error text for result
 * handlers. The state is fixed at construction, while Retry, ErrorMessage and, within the
 * assembly, CommandResult can be changed afterwards.
 */
using System;
using Valnelix.IO.Utilities;
using Valnelix.IO.DataTypes;

namespace Valnelix.IO.Results
{
    public class PWCommandResultEventArgs : EventArgs
    {
        private PWCommandState _CommandState;

        public PWCommandResult CommandResult { get; internal set; }

        public PWCommandState CommandState
        {
            get { return _CommandState; }
        }

        public object Tag { get; private set; }

        public ushort PartIndex { get; private set; }

        public ushort PartCount { get; private set; }

        public ushort Retries { get; private set; }

        public bool Retry { get; set; }

        public string ErrorMessage { get; set; }

        internal PWCommandResultEventArgs(object pvTag, ushort pvPartNr, ushort pvPartCnt, ushort pvRetries, PWCommandState pvCommandState,
            PWCommandResult pvCommandResult, string pvErrorMessage)
        {
            Tag = pvTag;
            PartIndex = pvPartNr;
            PartCount = pvPartCnt;
            Retries = pvRetries;
            _CommandState = pvCommandState;
            CommandResult = pvCommandResult;
            ErrorMessage = pvErrorMessage;
        }

        public override string ToString()
        {
            // The text comes from the shared PWToStringObject helper applied to this object.
            return PWToStringObject.TypeToString(this);
        }
    }
}
