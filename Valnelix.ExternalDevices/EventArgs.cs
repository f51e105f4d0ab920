using System;
using System.Drawing;
using Valnelix.IO;

namespace Valnelix.ExternalDevices
{
    /// <summary>
    /// Event that is fired when a external device response has parsed correctly.
    /// </summary>
    public class ExternalDeviceResponseParsedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the timestamp of the response.
        /// </summary>
        /// <value>The timestamp.</value>
        public DateTime Timestamp { get; internal set; }

        /// <summary>
        /// Gets the response.
        /// </summary>
        /// <value>The response.</value>
        public ExternalDeviceResponse Response { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Valnelix.ExternalDevices.ExternalDeviceResponseParsedEventArgs"/> class.
        /// </summary>
        public ExternalDeviceResponseParsedEventArgs() : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Valnelix.ExternalDevices.ExternalDeviceResponseParsedEventArgs"/> class.
        /// </summary>
        /// <param name="response">Response.</param>
        public ExternalDeviceResponseParsedEventArgs(ExternalDeviceResponse response)
        {
            // The time the args object was made, not the time the bytes arrived.
            Timestamp = DateTime.Now;
            Response = response;
        }
    }

    /// <summary>
    /// Event that is fired when a external device sends data to the application that needs to be logged.
    /// </summary>
    public class ExternalDeviceDataLoggedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>The text.</value>
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets the color.
        /// </summary>
        /// <value>The color.</value>
        public Color Color { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Valnelix.ExternalDevices.ExternalDeviceDataLoggedEventArgs"/> class.
        /// </summary>
        public ExternalDeviceDataLoggedEventArgs() : this(string.Empty, Color.Black)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Valnelix.ExternalDevices.ExternalDeviceDataLoggedEventArgs"/> class.
        /// </summary>
        /// <param name="text">Text.</param>
        public ExternalDeviceDataLoggedEventArgs(string text) : this(text, Color.Black)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Valnelix.ExternalDevices.ExternalDeviceDataLoggedEventArgs"/> class.
        /// </summary>
        /// <param name="text">Text.</param>
        /// <param name="color">Color.</param>
        public ExternalDeviceDataLoggedEventArgs(string text, Color color)
        {
            Text = text;
            Color = color;
        }
    }


}
