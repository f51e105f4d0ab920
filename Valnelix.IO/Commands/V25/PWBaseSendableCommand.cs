/*
 * Provides the shared sending behaviour for version 2.5 commands. A subclass supplies the command
 * code, timeouts, delays, version and reply filters, and this base turns them into a framed string
 * and a send through RequestProtocol. SendCurrentPart first refreshes Data from BuildData, then
 * asks the protocol to send with the subclass's timeout, ack check and filters, and reports
 * whether more parts follow. RequestProtocol must be assigned before any build, send or result
 * method runs, since each of them reads it.
 */
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Protocols.Base;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Queue;
using Valnelix.IO.Results;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Commands.V25
{
    abstract class PWBaseSendableCommand : ISendableCommand
    {
        /// <summary>
        /// Starts at one so that a single-part command reports no further parts without the
        /// subclass having to set a count.
        /// </summary>
        private ushort _partCount = 1;

        /// <summary>
        /// Holds the payload from the last BuildData call and stays empty until SendCurrentPart has
        /// run.
        /// </summary>
        protected string Data = string.Empty;
        protected abstract string Command { get; }

        #region ISendableCommand Members

        public virtual IRequestProtocol RequestProtocol 
        { get; set; }

        public virtual PWCommandResult CommandResult 
        { get; set; }
        
        public virtual string ErrorMessage 
        { get; set; }
        
        public virtual bool ExecuteAlone
        { get { return true; } }
        
        /// <summary>
        /// Build the commands data
        /// </summary>
        public virtual string BuildData()
        {
            // By default the payload carries only the sender's MacId; commands with parameters
            // override this to append them.
            return RequestProtocol.BuildData(RequestProtocol.Sender.MacId);
        }
        
        public abstract int SendTimeout { get; }

        public virtual ushort PartCount
        {
            get { return _partCount; }
            protected set { _partCount = value; }
        }

        public virtual ushort PartIndex 
        { get; protected set; }

        public virtual ulong CommandHandle 
        { get; set; }
        
        public virtual System.Type ReplyType 
        { get { return null; } }
 
        public virtual PWRequestPriority DefaultPriority 
        { get { return PWRequestPriority.Normal; } }

        public virtual PWCommandResultEventArgs GetNewResultEventArgs()
        {
            return new PWCommandResultEventArgs(RequestProtocol.Tag, PartIndex, PartCount, RequestProtocol.Retries,
                                                RequestProtocol.CommandState, CommandResult, ErrorMessage);
        }


        public virtual string GetStringToSend()
        {
            // The CRC covers only the command code and payload, not the header, and the line ends
            // with CR LF.
            return RequestProtocol.HeaderString + Command + Data + CRC16.GetCRC16(Command + Data) + "\r\n";
        }

        public virtual bool CheckCommandAck { get { return true; } }
        
        public virtual bool SendCurrentPart()
        {
            Data = BuildData();

            RequestProtocol.SendCommandToPort(SendTimeout, CheckCommandAck, FilterItems);
            // True while parts remain: with PartCount 3, PartIndex 1 gives 2 > 1, so true, and
            // PartIndex 2 gives false. With the default count of 1 it is always false.
            return (PartCount - 1) > PartIndex;
        }

        public abstract int PostSendDelay { get; }

        public virtual void PrepareNextPart()
        {
            // The base class cannot advance to another part, so this call throws unless a subclass
            // overrides it.
            throw new System.NotSupportedException();
        }

        public virtual void SetExtraParameters(params object[] pvParameters)
        {
            throw new System.NotSupportedException();
        }

        public virtual ulong GetHandle()
        {
            return CommandHandle;
        }
        #endregion //ICommand Members

        #region IPWQueueable Members

        public abstract PWSimpleVersion Version { get; }
        
        protected abstract IPWCommandFilterItem[] FilterItems { get; }


        #endregion //IPWQueueable Members
    }
}
