using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core
{
    /// <summary>
    /// An exception returned by the rest service.
    /// </summary>
    [Serializable]
    public class RestException : Exception, IXmlSerializable
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the file.
        /// </summary>
        public string File { get; set; }

        /// <summary>
        /// Gets or sets the line.
        /// </summary>
        public int? Line { get; set; }

        /// <summary>
        /// Gets or sets the trace.
        /// </summary>
        public string Trace { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Valnelix.Rest.Core.RestException"/> class.
        /// </summary>
        public RestException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Valnelix.Rest.Core.RestException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public RestException(string message = null)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Valnelix.Rest.Core.RestException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="file">The file.</param>
        /// <param name="line">The line.</param>
        /// <param name="trace">The trace.</param>
        public RestException(string message, string file = null, int? line = null, string trace = null)
            : base(message)
        {
            // File, line and trace describe where the service raised the error, not where this
            // exception was thrown.
            File = file;
            // Null when the service response had no line element.
            Line = line;
            Trace = trace;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Valnelix.Rest.Core.RestException"/> class.
        /// </summary>
        /// <param name="exceptionWrapper">The exception wrapper.</param>
        public RestException(RestExceptionWrapper exceptionWrapper)
            : this(exceptionWrapper.Message, exceptionWrapper.File, exceptionWrapper.Line, exceptionWrapper.StackTrace)
        {
        }

        #endregion

        #region IXmlSerializable

        /// <summary>
        /// Gets the schema.
        /// </summary>
        public XmlSchema GetSchema()
        {
            // Returning null is the usual convention for IXmlSerializable implementations.
            return null;
        }

        /// <summary>
        /// Writes the xml.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public void WriteXml(XmlWriter writer)
        {
        }

        /// <summary>
        /// Reads the xml.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public void ReadXml(XmlReader reader)
        {
        }

        #endregion

        /// <summary>
        /// Returns the message of the exception.
        /// </summary>
        public override string ToString()
        {
            // Overrides Exception.ToString, so logs show only the message and not this exception's
            // own stack trace.
            return Message;
        }
    }
}
