using System;
using System.Text;
using Valnelix.IO.DataTypes;
using Valnelix.IO.DataTypes.EventArguments;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Communication
{
    /// <summary>
    /// Base of every transport a network interface talks to its stick through ("com" ports, and
    /// the prefixes registered with PWSerialPortFactory). A subclass opens its stream, writes with
    /// SendRawData and hands everything it reads to RaiseDataReceived.
    /// </summary>
    public abstract class PWAbstractSerialInterface : IDisposable
    {
        /// <summary>
        /// Default passes received text on as command data; Raw passes it on untouched to the
        /// raw data listeners only (used while an image is sent byte by byte).
        /// </summary>
        public enum SerialCommunicationMode
        {
            Default,
            Raw
        }

        private readonly object _sendLock = new object();

        public PWAbstractSerialInterface(string pvPortIdentifier, PWNetworkInterface pvNetworkInterface)
        {
            PortIdentifier = pvPortIdentifier;
            NetworkInterface = pvNetworkInterface;
            CommunicationMode = SerialCommunicationMode.Default;
        }

        /// <summary>
        /// The port name as the user gave it.
        /// </summary>
        public string PortIdentifier { get; private set; }

        /// <summary>
        /// The reason the last Open failed, or null.
        /// </summary>
        public string LastError { get; protected set; }

        public SerialCommunicationMode CommunicationMode { get; set; }

        protected PWNetworkInterface NetworkInterface { get; private set; }

        /// <summary>
        /// Received text in Default mode, for the receive buffer.
        /// </summary>
        public event EventHandler<RawDataReceivedEventArgs> OnCommandDataReceived;

        /// <summary>
        /// Received text in Raw mode.
        /// </summary>
        public event EventHandler<RawDataReceivedEventArgs> OnRawDataReceived;

        public abstract bool Open();

        public abstract void Close();

        public abstract bool IsOpen();

        public abstract void SendRawData(string pvData);

        public abstract void SendRawData(byte[] pvData);

        public abstract void SendRawData(char[] pvData);

        public abstract void DiscardInBuffer();

        /// <summary>
        /// Passes received text to the listeners of the current mode.
        /// </summary>
        protected void RaiseDataReceived(string pvData)
        {
            if (string.IsNullOrEmpty(pvData))
            {
                return;
            }

            if (GlobalSettings.WriteRawDataToDebug && NetworkInterface != null)
            {
                NetworkInterface.LogMessage(PortIdentifier + " < " + ToPrintable(pvData), PWMessageType.DebugRawDataIn);
            }

            EventHandler<RawDataReceivedEventArgs> lvHandler = CommunicationMode == SerialCommunicationMode.Raw ? OnRawDataReceived : OnCommandDataReceived;
            if (lvHandler != null)
            {
                lvHandler(this, new RawDataReceivedEventArgs(pvData));
            }
        }

        internal void SendCommandToPort(ISendableCommand pvCommand)
        {
            string lvData = pvCommand.GetStringToSend();
            if (GlobalSettings.WriteRawDataToDebug && NetworkInterface != null)
            {
                NetworkInterface.LogMessage(PortIdentifier + " > " + ToPrintable(lvData), PWMessageType.DebugRawDataOut);
            }

            lock (_sendLock)
            {
                SendRawData(lvData);
            }
        }

        internal void SendRawDataToPort(byte[] pvData)
        {
            lock (_sendLock)
            {
                SendRawData(pvData);
            }
        }

        internal void SendRawDataToPort(char[] pvData)
        {
            lock (_sendLock)
            {
                SendRawData(pvData);
            }
        }

        /// <summary>
        /// Control characters are shown as &lt;xx&gt; so a log line stays on one line.
        /// </summary>
        private static string ToPrintable(string pvData)
        {
            StringBuilder lvBuilder = new StringBuilder(pvData.Length);
            foreach (char c in pvData)
            {
                if (c < ' ')
                    lvBuilder.AppendFormat("<{0:X2}>", (int)c);
                else
                    lvBuilder.Append(c);
            }
            return lvBuilder.ToString();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                OnCommandDataReceived = null;
                OnRawDataReceived = null;
            }
        }
    }
}
