/*
 * Wraps a TCP connection in a designer-friendly component with a serial-port style API. Open
 * connects a TcpClient and keeps its NetworkStream, which the read and write methods then use, so
 * Open has to come first. Each Write starts an asynchronous write and an asynchronous read, then
 * waits up to CommandTimeout for the read. The callbacks raise DataSent, DataReceived or
 * ErrorReceived, and the wait itself can raise TimeoutOccured; each event carries the caller's tag
 * and byte arrays. The designer and action-list classes expose Hostname and Port in the Visual
 * Studio smart-tag panel.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using System.Drawing;

namespace Valnelix.IO.Ports
{
    /// <summary>
    /// The handler signatures for the four events of EthernetPort, each taking the matching
    /// event-args class below.
    /// </summary>
    public delegate void EthernetDataReceivedEventHandler(object sender, EthernetDataReceivedEventArgs e);
    public delegate void EthernetDataSentEventHandler(object sender, EthernetDataSentEventArgs e);
    public delegate void EthernetErrorReceivedEventHandler(object sender, EthernetErrorReceivedEventArgs e);
    public delegate void EthernetTimeoutOccuredEventHandler(object sender, EthernetTimeoutOccuredEventArgs e);

    public class EthernetDataReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the object the caller passed to Write unchanged, so a handler can match a response
        /// to the request that caused it.
        /// </summary>
        public object Tag;

        public byte[] RequestData { get; set; }
        /// <summary>
        /// Starts as the full read buffer allocated by Write, and ParseDataReceived trims it to the
        /// bytes actually read before the event is raised.
        /// </summary>
        public byte[] ResponseData { get; set; }

        public EthernetDataReceivedEventArgs() : this(null, null)
        {
        }

        public EthernetDataReceivedEventArgs(object tag, byte[] responseData) : this(tag, responseData, null)
        {
        }

        public EthernetDataReceivedEventArgs(object tag, byte[] responseData, byte[] requestData)
        {
            Tag = tag;
            ResponseData = responseData;
            RequestData = requestData;
        }
    }

    public class EthernetDataSentEventArgs : EventArgs
    {
        public object Tag;

        /// <summary>
        /// References the whole buffer given to Write, not just the offset and count slice that was
        /// sent.
        /// </summary>
        public byte[] RequestData { get; set; }

        public EthernetDataSentEventArgs() : this(null, null)
        {
        }

        public EthernetDataSentEventArgs(object tag, byte[] requestData)
        {
            Tag = tag;
            RequestData = requestData;
        }
    }

    public class EthernetErrorReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Same tag that was passed to Write, carried through so the failed request can be
        /// identified.
        /// </summary>
        public object Tag;

        public byte[] RequestData { get; set; }

        public EthernetErrorReceivedEventArgs() : this(null, null)
        {
        }

        public EthernetErrorReceivedEventArgs(object tag, byte[] requestData)
        {
            Tag = tag;
            RequestData = requestData;
        }
    }

    public class EthernetTimeoutOccuredEventArgs : EventArgs
    {
        public object Tag;

        /// <summary>
        /// The request whose response did not arrive within CommandTimeout.
        /// </summary>
        public byte[] RequestData { get; set; }

        public EthernetTimeoutOccuredEventArgs() : this(null, null)
        {
        }

        public EthernetTimeoutOccuredEventArgs(object tag, byte[] requestData)
        {
            Tag = tag;
            RequestData = requestData;
        }
    }

    [
        System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust"),
    ]
    public class EthernetPortDesigner : System.ComponentModel.Design.ComponentDesigner
    {
        /// <summary>
        /// Built on first access to ActionLists and then reused, so the designer always sees the
        /// same list instance.
        /// </summary>
        private DesignerActionListCollection _ActionLists;

        public override DesignerActionListCollection ActionLists
        {
            get
            {
                if (_ActionLists == null)
                {
                    _ActionLists = new DesignerActionListCollection();
                    _ActionLists.Add(new EthernetPortActionList(this.Component));
                }
                return _ActionLists;
            }
        }
    }

    public class EthernetPortActionList : System.ComponentModel.Design.DesignerActionList
    {
        private EthernetPort _EthernetPort;
        private DesignerActionUIService _DesignerActionUISvc;

        public EthernetPortActionList(System.ComponentModel.IComponent component)
            : base(component)
        {
            // If the component is not an EthernetPort, this is null and every property access
            // below throws.
            _EthernetPort = component as EthernetPort;
            _DesignerActionUISvc = GetService(typeof(DesignerActionUIService)) as DesignerActionUIService;
        }

        private PropertyDescriptor GetPropertyByName(String propName)
        {
            // Goes through TypeDescriptor rather than the property itself, so a missing name
            // throws an ArgumentException instead of failing silently.
            PropertyDescriptor prop = TypeDescriptor.GetProperties(_EthernetPort)[propName];
            if (prop == null)
                throw new ArgumentException("Matching EthernetPort property not found!", propName);
            return prop;
        }

        public String Hostname
        {
            get
            {
                return _EthernetPort.Hostname;
            }
            set
            {
                // Setting through the PropertyDescriptor lets the designer record the change,
                // which a direct assignment would bypass.
                GetPropertyByName("Hostname").SetValue(_EthernetPort, value);
            }
        }

        public int Port
        {
            get
            {
                return _EthernetPort.Port;
            }
            set
            {
                GetPropertyByName("Port").SetValue(_EthernetPort, value);
            }
        }

        public override DesignerActionItemCollection GetSortedActionItems()
        {
            // The member names "Hostname" and "Port" must match the properties of this action
            // list, because the smart-tag panel binds them by name.
            DesignerActionItemCollection items = new DesignerActionItemCollection();

            items.Add(new DesignerActionHeaderItem("Connection"));
            items.Add(new DesignerActionPropertyItem("Hostname", "Host", "Connection", "Sets the host to connect to."));
            items.Add(new DesignerActionPropertyItem("Port", "Port", "Connection", "Sets the port to connect to."));

            return items;
        }
    }

    [
    System.Drawing.ToolboxBitmap(typeof(EthernetPort), "EthernetPort.EthernetPort.bmp"),
    System.Diagnostics.MonitoringDescription("EthernetPortDesc"),
    DesignerCategory("Component"),
    Designer(typeof(EthernetPortDesigner))
    ]
    public class EthernetPort : Component
    {
        /// <summary>
        /// Matches the -1 value that NetworkStream uses for an infinite read or write timeout.
        /// </summary>
        public const Int32 InfiniteTimeout = -1;

        /// <summary>
        /// Set by Open and never reset to null, so IsOpen relies on Connected rather than on a null
        /// check after Close.
        /// </summary>
        protected TcpClient _client;
        /// <summary>
        /// Acts as the staging area for Read(char[]), and its length is the size of the fresh
        /// buffer Write allocates for each response.
        /// </summary>
        protected Byte[] _readBuffer;
        protected Byte[] _writeBuffer;

        /// <summary>
        /// The defaults are set after the chained constructor has stored the host and port. Only
        /// this parameterless path allocates buffers. The other constructors leave CommandTimeout
        /// at 0, and the buffer-size getters then report 4096 and 2048.
        /// </summary>
        public EthernetPort()
            : this("localhost", 80)
        {
            InitializeComponent();

            NewLine = "\n";
            CommandTimeout = 0;
            _readBuffer = new Byte[4096];
            _writeBuffer = new Byte[2048];
        }

        /// <summary>
        /// The container takes ownership, so disposing the container disposes this port and closes
        /// its connection. Hostname stays null and Port stays 0 until they are set.
        /// </summary>
        public EthernetPort(System.ComponentModel.IContainer container)
        {
            ///
            /// Required for Windows.Forms Class Composition Designer support
            ///
            container.Add(this);
            NewLine = "\n";

            InitializeComponent();
        }

        public EthernetPort(String hostname)
            : this(hostname, 80)
        {
        }

        public EthernetPort(String hostname, int port)
        {
            // Stores the values only. No connection is made until Open is called.
            Hostname = hostname;
            Port = port;
            NewLine = "\n";
        }

        #region Member variables and properties
        #region BaseStream
        [
        Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
        ]
        public NetworkStream BaseStream
        {
            get;
            protected set;
        }
        #endregion

        #region BytesToRead
        [
        Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
        ]
        public int BytesToRead
        {
            get;
            protected set;
        }
        #endregion BytesToRead

        #region BytesToWrite
        [
        Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
        ]
        public int BytesToWrite
        {
            get;
            protected set;
        }
        #endregion BytesToWrite

        #region Hostname
        [
        Category("Connection"),
        DefaultValue("localhost"),
        Browsable(true),
        MonitoringDescription("Hostname")
        ]
        public String Hostname
        {
            get;
            set;
        }
        #endregion Hostname

        #region IsOpen
        [Browsable(false)]
        public Boolean IsOpen
        {
            get
            {
                // Connected reflects the socket state as of the last I/O operation, so a peer that
                // has gone away may still read as open until the next read or write.
                return (_client != null && _client.Connected);
            }
        }
        #endregion IsOpen

        #region NewLine
        [
        Browsable(false),
        DefaultValue("\n"),
        MonitoringDescription("NewLine")
        ]
        public String NewLine
        {
            get;
            set;
        }
        #endregion NewLine

        #region Port
        [
        Category("Connection"),
        DefaultValue(80),
        Browsable(true),
        MonitoringDescription("Port")
        ]
        public int Port
        {
            get;
            set;
        }
        #endregion Port

        #region ReadBufferSize
        [
        Category("Buffer"),
        DefaultValue(4096),
        Browsable(true),
        MonitoringDescription("ReadBufferSize")
        ]
        public int ReadBufferSize
        {
            get
            {
                // A null buffer, which the non-default constructors leave, reports the default
                // size, so Write can still allocate a response buffer of that length.
                if (_readBuffer != null) return _readBuffer.Length;
                else return 4096;
            }
            set
            {
                // Replaces the buffer with a zeroed one of the new size. Its earlier contents are
                // discarded, and a negative value throws.
                _readBuffer = new Byte[value];
            }
        }
        #endregion ReadBufferSize

        #region ReadTimeout
        [
        Category("Timeout"),
        DefaultValue(-1),
        Browsable(true),
        MonitoringDescription("ReadTimeout")
        ]
        public int ReadTimeout
        {
            get
            {
                if (BaseStream != null) return BaseStream.ReadTimeout;
                else return InfiniteTimeout;
            }
            set
            {
                // A value set before Open has nowhere to go and is discarded, because each Open
                // creates a new stream with its own default timeout. Set it after Open.
                if (BaseStream != null)
                    BaseStream.ReadTimeout = value;
            }
        }
        #endregion ReadTimeout

        #region commandtimeout
        [
        Category("Timeout"),
        DefaultValue(0),
        Browsable(true),
        MonitoringDescription("CommandTimeout")
        ]
        public int CommandTimeout
        {
            // Milliseconds that Write waits for a response. 0 means no wait at all, and
            // InfiniteTimeout (-1) waits without limit.
            get;
            set;
        }
        #endregion commandtimeout

        #region WriteBufferSize
        [
        Category("Buffer"),
        DefaultValue(2048),
        Browsable(true),
        MonitoringDescription("WriteBufferSize")
        ]
        public int WriteBufferSize
        {
            get
            {
                if (_writeBuffer != null) return _writeBuffer.Length;
                else return 2048;
            }
            set
            {
                _writeBuffer = new Byte[value];
            }
        }
        #endregion WriteBufferSize

        #region WriteTimeout
        [
        Category("Timeout"),
        DefaultValue(-1),
        Browsable(true),
        MonitoringDescription("WriteTimeout")
        ]
        public int WriteTimeout
        {
            get
            {
                if (BaseStream != null) return BaseStream.WriteTimeout;
                else return InfiniteTimeout;
            }
            set
            {
                if (BaseStream != null)
                    BaseStream.WriteTimeout = value;
            }
        }
        #endregion WriteTimeout
        #endregion Member variables and Properties


        #region Events
        #region DataReceived
        [
        Category("Data"),
        Browsable(true)
        ]
        public event EthernetDataReceivedEventHandler DataReceived;
        #endregion DataReceived

        #region DataSent
        [
        Category("Data"),
        Browsable(true)
        ]
        public event EthernetDataSentEventHandler DataSent;
        #endregion DataSent

        #region ErrorReceived
        [
        Category("Error"),
        Browsable(true)
        ]
        public event EthernetErrorReceivedEventHandler ErrorReceived;
        #endregion ErrorReceived

        #region TimeoutOccured
        [
        Category("Error"),
        Browsable(true)
        ]
        public event EthernetTimeoutOccuredEventHandler TimeoutOccured;
        #endregion TimeoutOccured
        #endregion Events

        #region Methods
        #region Close
        public void Close()
        {
            // The stream is closed before the client. Neither field is cleared, so IsOpen turns
            // false through Connected.
            if (BaseStream != null) BaseStream.Close();
            if (_client != null) _client.Close();
        }
        #endregion Close

        #region DiscardInBuffer
        public void DiscardInBuffer()
        {
            // Only zeroes the local staging array. Bytes still pending on the socket are left
            // unread.
            if (_readBuffer == null) return;
            for (int i = 0; _readBuffer.Length > i; i++)
                _readBuffer[i] = 0;
        }
        #endregion DiscardInBuffer

        #region DiscardOutBuffer
        public void DiscardOutBuffer()
        {
            if (_writeBuffer == null) return;
            for (int i = 0; _writeBuffer.Length > i; i++)
                _writeBuffer[i] = 0;
        }
        #endregion DiscardOutBuffer

        #region Open
        public void Open()
        {
            // This TcpClient constructor resolves the host and connects synchronously, and it
            // throws a SocketException if the connection fails.
            _client = new TcpClient(Hostname, Port);
            BaseStream = _client.GetStream();
        }
        #endregion Open

        #region Read
        public int Read(Byte[] buffer, int offset, int count)
        {
            // Returns 0 when not open, which a caller cannot tell apart from end of stream.
            if (!IsOpen) return 0;
            return BaseStream.Read(buffer, offset, count);
        }

        public int Read(char[] buffer, int offset, int count)
        {
            if (!IsOpen) return 0;
            if (_readBuffer == null) _readBuffer = new Byte[ReadBufferSize];
            // Reads into the staging buffer at the same offset as the caller's array, then decodes
            // that span as ASCII into the caller's char array.
            int result = BaseStream.Read(_readBuffer, offset, count);
            if (buffer != null)
                Encoding.ASCII.GetChars(_readBuffer, offset, result, buffer, offset);
            return result;
        }

        public int ReadByte()
        {
            if (!IsOpen) return -1;
            return BaseStream.ReadByte();
        }

        public int ReadChar()
        {
            if (!IsOpen) return -1;
            // Returns a raw byte, not a decoded character, so values above 127 come back
            // unchanged.
            return BaseStream.ReadByte();
        }

        /// <summary>
        /// Unlike Read, this and the two methods below use BaseStream with no IsOpen check, so they
        /// require a prior Open.
        /// </summary>
        public String ReadExisting()
        {
            String result = String.Empty;
            // Drains only the bytes already buffered by the socket and never blocks for more. An
            // empty string means nothing was pending.
            while (BaseStream.DataAvailable)
            {
                int data = BaseStream.ReadByte();
                if (data < 0) break;
                // Each byte is mapped to the char with the same code, with no encoding applied.
                result += (char)data;
            }
            return result;
        }

        public String ReadLine()
        {
            String result = String.Empty;
            while (true)
            {
                int data = BaseStream.ReadByte();
                if (data < 0) break;
                result += (char)data;
                // Checks both the last one and the last two characters so that one- or
                // two-character terminators work. With NewLine "\r\n" and input "OK\r\n", only the
                // final '\n' makes the last two chars equal "\r\n". The terminator stays in the
                // result, and a NewLine longer than two characters never matches, so reading
                // continues until the stream ends.
                if ((result.Length > 0) && (result.Substring(result.Length - 1, 1) == NewLine)) break;
                if ((result.Length > 1) && (result.Substring(result.Length - 2, 2) == NewLine)) break;
            }
            return result;
        }

        public String ReadTo(String value)
        {
            String result = String.Empty;
            while (true)
            {
                int data = BaseStream.ReadByte();
                if (data < 0) break;
                result += (char)data;
                // The matched value stays at the end of the result. With an empty value, the
                // comparison succeeds after the first byte, so exactly one character is returned.
                if ((result.Length >= value.Length) && (result.Substring(result.Length - value.Length, value.Length) == value)) break;
            }
            return result;
        }
        #endregion Read

        #region Write
        public void Write(object tag, String text)
        {
            // ASCII encoding turns every non-ASCII character into '?', one byte per character.
            Byte[] data = Encoding.ASCII.GetBytes(text);
            Write(tag, data, 0, data.Length);
        }

        public void Write(object tag, Byte[] buffer, int offset, int count)
        {
            if (!IsOpen) return;
            try
            {
                Boolean readCompleted = false;
                
                IAsyncResult asyncResultRead = null;
                // The write and the read are both started without waiting for each other, so the
                // read completes with the first chunk that arrives, which may be only part of a
                // longer reply.
                BaseStream.BeginWrite(buffer, offset, count, new AsyncCallback(ParseDataSent), new EthernetDataSentEventArgs(tag, buffer));
                
                // A new buffer is allocated for each call, so responses to overlapping writes
                // never share storage.
                byte[] readBuffer = new byte[ReadBufferSize];
                asyncResultRead = BaseStream.BeginRead(readBuffer, 0, readBuffer.Length, new AsyncCallback(ParseDataReceived), new EthernetDataReceivedEventArgs(tag, readBuffer, buffer));

                // With the default CommandTimeout of 0, this only polls, so TimeoutOccured fires
                // unless the reply is already in.
                readCompleted = asyncResultRead.AsyncWaitHandle.WaitOne(CommandTimeout, false);

                if (readCompleted == false)
                {
                    // The pending read is not cancelled, so a late reply can still raise
                    // DataReceived after this event.
                    OnTimeoutOccured(this, new EthernetTimeoutOccuredEventArgs(tag, buffer));
                }
            }
            catch
            {
                // Catches synchronous failures from BeginWrite, BeginRead or the wait, and reports
                // them with the same tag. Failures inside the callbacks are handled there instead.
                EthernetErrorReceivedEventArgs eventArgs = new EthernetErrorReceivedEventArgs(tag, buffer);
                OnErrorReceived(this, eventArgs);
            }
        }

        public void Write(object tag, Byte[] buffer)
        {
            Write(tag, buffer, 0, buffer.Length);
        }

        public void Write(object tag, char[] buffer, int offset, int count)
        {
            // Encodes the whole array, which with ASCII gives one byte per char, so offset and
            // count still point to the same elements.
            Byte[] data = Encoding.ASCII.GetBytes(buffer);
            Write(tag, data, offset, count);
        }

        public void Write(object tag, char[] buffer)
        {
            Write(tag, buffer, 0, buffer.Length);
        }

        public void WriteLine(object tag, String text)
        {
            // NewLine is appended before encoding, so a non-ASCII terminator would be sent as '?'.
            Write(tag, text + NewLine);
        }
        #endregion Write
        #endregion Methods

        [Browsable(false)]
        protected void ParseDataReceived(IAsyncResult result)
        {
            try
            {
                // The exact type check skips completions whose state is anything other than this
                // event-args class, including subclasses.
                if (result.AsyncState.GetType() != typeof(EthernetDataReceivedEventArgs)) return;

                int bytesRead = BaseStream.EndRead(result);

                var eventArgs = (EthernetDataReceivedEventArgs)result.AsyncState;
                byte[] responseData = eventArgs.ResponseData;
                // Trims the buffer to the bytes received, for example from 4096 to 12. A read of 0
                // bytes at end of stream gives an empty array.
                Array.Resize(ref responseData, bytesRead);
                eventArgs.ResponseData = responseData;

                // Any exception from EndRead or from a DataReceived handler is swallowed below, so
                // a failed read raises no event at all.
                OnDataReceived(this, (EthernetDataReceivedEventArgs)result.AsyncState);
            }
            catch (Exception)
            {
            }
        }

        [Browsable(false)] 
        protected void ParseDataSent(IAsyncResult result)
        {
            try
            {
                // EndWrite comes before the type check so that the write is completed and any
                // write failure reaches the catch.
                BaseStream.EndWrite(result);
                if (result.AsyncState.GetType() != typeof(EthernetDataSentEventArgs)) return;

                OnDataSent(this, (EthernetDataSentEventArgs)result.AsyncState);
            }
            catch
            {
                try
                {
                    // The inner try keeps exceptions from ErrorReceived handlers from escaping
                    // onto the callback thread.
                    var sentArgs = result.AsyncState as EthernetDataSentEventArgs;
                    if (sentArgs != null)
                        OnErrorReceived(this, new EthernetErrorReceivedEventArgs(sentArgs.Tag, sentArgs.RequestData));
                }
                catch
                {
                }
            }
        }

        [Browsable(false)]
        protected void ParseErrorReceived(IAsyncResult result)
        {
            // Flushes before the type check, so the stream is flushed even when the state does not
            // match.
            BaseStream.Flush();
            if (result.AsyncState.GetType() != typeof(EthernetErrorReceivedEventArgs)) return;

            OnErrorReceived(this, (EthernetErrorReceivedEventArgs)result.AsyncState);
        }

        #region On[Event]
        /// <summary>
        /// These raisers are virtual so subclasses can intercept. DataReceived and DataSent are
        /// raised on whatever thread runs the async callback, not on the thread that called Write.
        /// </summary>
        protected virtual void OnDataReceived(object sender, EthernetDataReceivedEventArgs e)
        {
            if (DataReceived != null) DataReceived(sender, e);
        }

        protected virtual void OnDataSent(object sender, EthernetDataSentEventArgs e)
        {
            if (DataSent != null) DataSent(sender, e);
        }

        protected virtual void OnErrorReceived(object sender, EthernetErrorReceivedEventArgs e)
        {
            if (ErrorReceived != null) ErrorReceived(sender, e);
        }

        protected virtual void OnTimeoutOccured(object sender, EthernetTimeoutOccuredEventArgs e)
        {
            if (TimeoutOccured != null) TimeoutOccured(sender, e);
        }
        #endregion On[Event]
        #region Dispose() and InitializeComponent()

        /// <summary> 
        /// Clean up any active Windows Form components.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // Closes the stream and client when disposing, whether or not a container owns this
            // component.
            if (disposing) Close();
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - don't modify
        /// the contents of this method with the code editor!
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion

        #region Component Designer generated code
        private System.ComponentModel.IContainer components;
        #endregion
    }
}
