/*
 * Base for version 2.0 protocol handling: every instance fills FirstMCAcks with four ack codes for
 * derived classes to read, and two static methods return the request and received implementation
 * types for this version.
 */
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Protocols.Base.RequestProto;
using System.Collections.Generic;
using Valnelix.IO.DataTypes;

namespace Valnelix.IO.Protocols.Base
{
    internal abstract class ProtoV2_0
    {
        #region Properties

        protected IList<AckCode> FirstMCAcks { get; private set; }

        #endregion

        #region Constructors

        public ProtoV2_0()
        {
            // Capacity 4 matches the four codes added below.
            this.FirstMCAcks = new List<AckCode>(4);
            this.FirstMCAcks.Add(AckCode.HN_EMBER_STACK_ERROR);
            this.FirstMCAcks.Add(AckCode.HN_OK);
            this.FirstMCAcks.Add(AckCode.HN_COMMAND_INVALID);
            this.FirstMCAcks.Add(AckCode.HN_COMMAND_NOT_ALLOWED);
        }

        #endregion

        #region Owner methods

        internal static System.Type GetRequestImplementation()
        {
            return typeof(RequestProtoV2_0);
        }

        internal static System.Type GetReceivedImplementation()
        {
            return typeof(ReceivedProtoV2_0);
        }

        #endregion
    }
}
