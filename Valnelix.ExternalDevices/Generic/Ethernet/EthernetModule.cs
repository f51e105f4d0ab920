/*
 * Base for external devices reached over a TCP socket: it owns one EthernetPort, opens it in
 * ConnectTcp and wires the port's data, sent, error and timeout events to virtual handlers that
 * subclasses override to parse replies. Subclasses raise ResponseParsed through
 * HandleExternalDeviceResponseParsedEvent once a reply is decoded. Host and TcpPort must be set
 * before ConnectTcp() is called, either by the constructor or by the ConnectTcp overload. The
 * serial number is the remote host's MAC address, found through DNS and ARP and then cached.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Valnelix.IO.Ports;
using Valnelix.Util;
using Valnelix.Utils;

namespace Valnelix.ExternalDevices.Generic.Ethernet
{
    /// <summary>
    /// ExternalDevice that connects via an Ethernet socket
    /// </summary>
    public abstract class EthernetModule : ExternalDevice
    {
        public event ExternalDeviceResponseParsedEventHandler ResponseParsed;

        public DateTime LastDataReceivedTimeStamp
        {
            get;
            protected set;
        }

        /// <summary>
        /// Gets or sets the read timeout of the port.
        /// </summary>
        /// <value>The read timeout.</value>
        public Int32 ReadTimeout
        {
            // Returns 0 and ignores writes while no port exists; since ConnectTcp always makes a
            // new port, a timeout set before connecting, or before a reconnect, is lost.
            get 
            { 
                if(port != null) return port.ReadTimeout;
                else return 0;
            }
            set 
            {
                if(port != null) port.ReadTimeout = value;
            }
        }

        /// <summary>
        /// Gets or sets the write timeout of the port.
        /// </summary>
        /// <value>The write timeout.</value>
        public Int32 WriteTimeout
        {
            // Same rule as ReadTimeout: 0 and a dropped write while disconnected.
            get 
            { 
                if(port != null) return port.WriteTimeout;
                else return 0;
            }
            set 
            { 
                if(port != null) port.WriteTimeout = value;
            }
        }

        public string Host
        {
            get;
            protected set;
        }

        public Int32 TcpPort
        {
            get;
            protected set;
        }

        public Boolean IsConnected
        {
            get 
            {
                // True only while a port exists and reports itself open; after a failed Open the
                // port stays assigned but this is false.
                return port != null && port.IsOpen;
            }
        }


        protected EthernetPort port;
  
       
        /// <summary>
        /// Leaves Host null and TcpPort 0, so an instance made this way connects through
        /// ConnectTcp(hostname, port).
        /// </summary>
        public EthernetModule(string guid) : base (guid)
        {
        }

        public EthernetModule(string guid, string host, Int32 port): base(guid)
        {
            Host = host;
            TcpPort = port;
        }

        public void HandleExternalDeviceResponseParsedEvent(object sender, ExternalDeviceResponseParsedEventArgs e)
        {
            if(ResponseParsed != null) ResponseParsed(sender, e);
        }

        /// <summary>
        /// Empty by default, so a subclass that does not override these read methods does nothing
        /// for the meter.
        /// </summary>
        public virtual void ReadEnergyUsage(ExternalMeter meter)
        {
        }

        public virtual void ReadPowerUsage(ExternalMeter meter)
        {
        }
        public virtual void ReadEnergyProduction(ExternalMeter meter)
        {
        }

        public virtual void ReadPowerProduction(ExternalMeter meter)
        {
        }

        /// <summary>
        /// Holds the first MAC found and is never cleared, so a later Host change through
        /// ConnectTcp keeps the old address; failed lookups are not cached and are retried on each
        /// call.
        /// </summary>
        private MacAddress _macaddress;
        public MacAddress GetRemoteMacAddress()
        {
            if (_macaddress != null) { return _macaddress; }
            try
            {
                IPAddress[] addresses = Dns.GetHostAddresses(this.Host);
                if (addresses.Length == 0) { return null; }
                foreach (IPAddress ip in addresses)
                {
                    // Only the first IPv4 address is used. A host with only IPv6 addresses gives
                    // null, and so does any exception from DNS, ARP or the MacAddress constructor,
                    // because the empty catch swallows it.
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                    {
                        _macaddress = new MacAddress(PWWin32.GetMacUsingARP(ip));
                        return _macaddress;
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        public override string GetSerialNumber()
        {
            MacAddress address = GetRemoteMacAddress();
            if (address == null) { return ""; }
            return address.ToString(string.Empty);
        }

        public void ConnectTcp(string hostname, int port)
        {
            this.Host = hostname;
            this.TcpPort = port;

            ConnectTcp();
        }

        /// <summary>
        /// Always makes a new port and closes the one before it. The command timeout is set
        /// only after Open, and handlers are attached after Open, so events raised during Open are
        /// not seen.
        /// </summary>
        public void ConnectTcp()
        {
            // Closing first keeps at most one port open per instance; if Open throws, the new
            // unopened port stays in the field with no handlers attached.
            Disconnect();
            this.port = new EthernetPort(Host, TcpPort);
            this.port.Open();
            this.port.CommandTimeout = 10000;

            this.port.DataReceived += new EthernetDataReceivedEventHandler(OnDataReceived);
            this.port.DataSent += new EthernetDataSentEventHandler(OnDataSent);
            this.port.ErrorReceived += new EthernetErrorReceivedEventHandler(OnErrorReceived);
            this.port.TimeoutOccured += new EthernetTimeoutOccuredEventHandler(OnTimeoutOccured);

            // Reset at connect time; this class sets it nowhere else, so subclasses update it as
            // data arrives.
            LastDataReceivedTimeStamp = DateTime.Now;
        }

        public void Disconnect()
        {
            if (port == null) { return; }
            port.Close();
            this.port = null;
        }

        public bool SendRawData(object tag, byte[] data)
        {
            // Returns false without writing when not connected; true only means the bytes were
            // handed to the port, not that the device answered.
            if (port == null || !port.IsOpen) { return false; }

            this.port.Write(tag, data);
            return true;
        }

        protected virtual void OnDataReceived(object sender, EthernetDataReceivedEventArgs e)
        {
            
        }

        protected virtual void OnDataSent(object sender, EthernetDataSentEventArgs e)
        {
            // Logs outgoing bytes as a hex block prefixed with "--> "; a null or empty request is
            // logged as "[no data]" in the failure style.
            if (e.RequestData != null && e.RequestData.Length > 0)
            {
                LogRaw(DataInfo.OutputSuccess, Valnelix.Utils.Conversions.Conversion.HexifyBlock(e.RequestData, 8, "--> ") + "\r\n");
            }
            else
            {
                LogRaw(DataInfo.OutputFail, "[no data]\r\n");
            }
        }


        protected virtual void OnErrorReceived(object sender, EthernetErrorReceivedEventArgs e)
        {
        }

        protected virtual void OnTimeoutOccured(object sender, EthernetTimeoutOccuredEventArgs e)
        {

        }
    }
}
