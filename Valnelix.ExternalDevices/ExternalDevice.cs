using System;
using System.Drawing;

namespace Valnelix.ExternalDevices
{
    /// <summary>
    /// Base of the devices that read external meters (gateways, hubs). It holds the device's
    /// settings and hands its log lines to whoever listens.
    /// </summary>
    public abstract class ExternalDevice
    {
        public string GUId { get; protected set; }

        public DeviceSettings Settings { get; protected set; }

        /// <summary>
        /// Readable lines about what the device did or received.
        /// </summary>
        public event ExternalDeviceTextDataLoggedEventHandler TextDataLogged;

        /// <summary>
        /// Raw bytes sent or received, as hex text.
        /// </summary>
        public event ExternalDeviceRawDataLoggedEventHandler RawDataLogged;

        protected ExternalDevice(string guid)
        {
            this.GUId = guid;
        }

        public abstract string GetSerialNumber();

        protected void LogText(string text, Color color)
        {
            if (TextDataLogged != null) TextDataLogged(this, new ExternalDeviceDataLoggedEventArgs(text, color));
        }

        /// <summary>
        /// Failed input or output is logged in red, everything else in black.
        /// </summary>
        protected void LogRaw(DataInfo info, string text)
        {
            Color color = (info == DataInfo.OutputFail || info == DataInfo.InputFail || info == DataInfo.GeneralFail) ? Color.Red : Color.Black;
            if (RawDataLogged != null) RawDataLogged(this, new ExternalDeviceDataLoggedEventArgs(text, color));
        }
    }
}
