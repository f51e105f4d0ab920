#region Usings

using System;
using System.Xml.Serialization;

#endregion

namespace Valnelix.Rest.Core.DataModel
{
    /// <summary>
    /// Represents an error.
    /// </summary>
    [Serializable, XmlRoot("error"), XmlType("error")]
    public class Error
    {
        #region Properties

        /// <summary>
        /// Gets or sets the code.
        /// </summary>
        /// <value>
        /// The code of the error.
        /// </value>
        [XmlElement("code")]
        public String Code { get; set; }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>
        /// The message of the error.
        /// </value>
        [XmlElement("message")]
        public String Message { get; set; }

        /// <summary>
        /// Gets or sets the reason phrase.
        /// </summary>
        /// <value>
        /// The reason phrase of the error.
        /// </value>
        [XmlElement("reason-phrase")]
        public String ReasonPhrase { get; set; }

        #endregion

        #region Methods
        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Returns only ReasonPhrase, or an empty string when it is null; Code and Message are
            // not included.
            return string.Format("{0}", ReasonPhrase ?? "");
        }
        #endregion
    }
}
