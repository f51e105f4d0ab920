/*
 * Exposes a routed command's reply bytes after the first 8 as a message, and reads the broadcast
 * flag from the first request byte.
 */
using System;

namespace Valnelix.IO.Results
{
public class PWRoutedApplicationMessageResult : PWRoutedCommandResult
{
    public Boolean IsBroadcast { get { return this.RequestData[0] != 0; } }
    /// <summary>
    /// Getting returns a new copy of bytes 8 onward. Setting keeps the first 8 reply bytes and
    /// appends the value, so a 12-byte reply yields a 4-byte message, and setting 3 bytes makes the
    /// reply 11 bytes.
    /// </summary>
    public Byte[] Message
    {
        get
        {
            Byte[] ReturnValue = new Byte[this.ReplyData.Length - 8];

            Array.Copy(this.ReplyData, 8, ReturnValue, 0, ReturnValue.Length);

            return ReturnValue;
        }
        set
        {
            Byte[] ReturnValue = new Byte[value.Length + 8];

            Array.Copy(this.ReplyData, ReturnValue, 8);
            Array.Copy(value, 0, ReturnValue, 8, value.Length);

            this.ReplyData = ReturnValue;
        }
    }

    internal PWRoutedApplicationMessageResult(ulong pvModule, ushort pvRequestCommandId, ushort pvRequestHandle, ushort pvReplyCommandId, DataTypes.PWStringData pvRequestData, DataTypes.PWStringData pvReplyData)
        : base(pvModule, pvRequestCommandId, pvRequestHandle, pvReplyCommandId, pvRequestData, pvReplyData)
    {
    }
}
}
