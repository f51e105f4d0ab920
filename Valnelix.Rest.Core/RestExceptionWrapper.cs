using System;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core
{
    /// <summary>
    /// The xml representation of an exception returned by the rest service.
    /// </summary>
    [Serializable]
    [XmlRoot("exception")]
    [XmlType("exception")]
    public class RestExceptionWrapper
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        [XmlElement("message")]
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the file.
        /// </summary>
        [XmlElement("file")]
        public string File { get; set; }

        /// <summary>
        /// Gets or sets the line.
        /// </summary>
        [XmlElement("line")]
        public int? Line { get; set; }

        /// <summary>
        /// Gets or sets the stack trace.
        /// </summary>
        [XmlElement("trace")]
        public string StackTrace { get; set; }

        #endregion

        /// <summary>
        /// Returns the message of the exception.
        /// </summary>
        public override string ToString()
        {
            // Only the message is returned, so file, line and trace do not appear in the string
            // form.
            return Message;
        }
    }
}
