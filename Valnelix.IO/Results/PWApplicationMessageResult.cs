/*
 * Turns a received application message into a sender module id and the raw bytes decoded from its
 * hex string value.
 */
using System;
using Valnelix.IO.DataTypes;
using System.Collections.Generic;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Results
{
    public class PWApplicationMessageResult : PWCommandResult
    {
        public UInt64 Module { get; private set; }
        public Byte[] Message { get; private set; }

        internal PWApplicationMessageResult(UInt64 pvSenderModule, PWStringData pvMessage)
        {
            Module = pvSenderModule;
            // The decoded list is copied into a new array sized to its count, so Message matches
            // the decoded length.
            List<byte> bytes = PWHexEncoding.HexStringToBytes(pvMessage.StringValue);
            Message = new byte[bytes.Count];
            bytes.CopyTo(Message);
        }
    }
}
