using System;
using System.Linq;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Protocols.Base.RequestProto;
using Valnelix.IO.DataTypes;
using System.Collections.Generic;

namespace Valnelix.IO.Protocols.Base
{
    /// <summary>
    /// Contains the static factory methods to create base Request and Received protocol instance for version 1.0 protocol datagrams
    /// </summary>
    internal abstract class ProtoV1_0
    {				
        internal static Type GetRequestImplementation()
        {
            // These two factories return the types, not instances; the caller creates the
            // instances.
            return typeof(RequestProtoV1_0);
        }

        internal static Type GetReceivedImplementation()
        {
            return typeof(ReceivedProtoV1_0);
        }

		/// <summary>
		/// The ACK replies that are out of order with the first reply from the Valnelix device that includes increments
		/// </summary>
		protected IList<AckCode> FirstMCAcks
		{
			get;
			private set;
		}

		/// <summary>
		/// A public constructor on an abstract class can only run from a derived class.
		/// </summary>
		public ProtoV1_0()
		{
			// The list holds the ack codes that can arrive out of order with the device's first
			// reply that carries increments; the capacity of 4 matches the four codes added.
			FirstMCAcks = new List<AckCode>(4);
			FirstMCAcks.Add(AckCode.HN_EMBER_STACK_ERROR);
			FirstMCAcks.Add(AckCode.HN_OK);
			FirstMCAcks.Add(AckCode.HN_COMMAND_INVALID);
			FirstMCAcks.Add(AckCode.HN_COMMAND_NOT_ALLOWED);
		}
    }
}
