/*
 * Stores a routed command's module MAC, handle, and request and reply command ids. It also holds
 * the request and reply payloads, decoded from hex strings into byte arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valnelix.IO.Utilities;
using Valnelix.IO.DataTypes;

namespace Valnelix.IO.Results
{
public class PWRoutedCommandResult : PWCommandResult
{
    public ulong Module { get; private set; }
    public ushort CommandHandle { get; private set; }
    public ushort RequestCommandId { get; private set; }
    public ushort ReplyCommandId { get; private set; }
    private byte[] m_RequestData;
    private byte[] m_ReplyData;
    public byte[] RequestData
    {
        get { return m_RequestData; }
        // Both setters copy the incoming array, but the getters return the stored array itself, so
        // a caller can change its bytes.
        private set { m_RequestData = new byte[value.Length]; value.CopyTo(m_RequestData, 0); }
    }
    public byte[] ReplyData
    {
        get { return m_ReplyData; }
        // Protected so a derived result can replace the reply bytes.
        protected set { m_ReplyData = new byte[value.Length]; value.CopyTo(m_ReplyData, 0); }
    }
    public bool ResponseRequired
    {
        // Any nonzero reply command id means a reply is expected.
        get { return this.ReplyCommandId > 0; }
    }

    internal PWRoutedCommandResult(ulong pvModule, ushort pvRequestCommandId, ushort pvRequestHandle, ushort pvReplyCommandId, PWStringData pvRequestData, PWStringData pvReplyData)
    {
        this.Module = pvModule;
        this.CommandHandle = pvRequestHandle;
        this.RequestCommandId = pvRequestCommandId;
        this.ReplyCommandId = pvReplyCommandId;
        this.RequestData = PWHexEncoding.HexStringToBytes(pvRequestData.StringValue).ToArray();
        this.ReplyData = PWHexEncoding.HexStringToBytes(pvReplyData.StringValue).ToArray();
    }
}
}
