/*
 * Holds one pulse input's logger settings as XML. The port travels as a string attribute that is
 * converted to and from the nullable Port, and the start value, factor, unit, quantity, direction,
 * master and slave travel as child elements.
 */
using System;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Configuration.P1Logger {
    /// <summary>
    /// 
    /// </summary>
    [Serializable()]
    [XmlRoot("pulse")]
    [XmlType("pulse")]
    public class Pulse
    {
        #region XmlAttribute
        /// <summary>
        ///
        /// </summary> 
        [XmlAttribute("port")]
        public string _Port
        {
            get
            {
                // Returning null when Port has no value makes the serializer leave the port
                // attribute out.
                if (Port.HasValue) return Port.Value.ToString();
                return null;
            }
            set
            {
                // Port is cleared first, so an empty or non-numeric attribute such as "abc" leaves
                // it null instead of keeping an earlier value, while "7" sets it to 7.
                Port = null;
                if (string.IsNullOrEmpty(value)) return;
                Int32 port = 0;
                if (Int32.TryParse(value, out port))
                {
                    Port = port;
                }
            }
        }
        #endregion XmlAttribute

        #region XmlIgnore
        /// <summary>
        ///
        /// </summary>
        [XmlIgnore()]
        public Int32? Port { get; set; }
        #endregion XmlIgnore

        #region XmlElement
        [XmlElement("start_value")]
        public Double? StartValue { get; set; }

        [XmlElement("factor")]
        public Double? Factor { get; set; }

        [XmlElement("unit")]
        public LogUnit Unit { get; set; }

        [XmlElement("quantity")]
        public LogType Quantity { get; set; }

        [XmlElement("direction")]
        public LogDirection Direction { get; set; }

        [XmlElement("master")]
        public Int32? Master { get; set; }

        [XmlElement("slave")]
        public Int32? Slave { get; set; }

        #endregion XmlElement

    }
}
