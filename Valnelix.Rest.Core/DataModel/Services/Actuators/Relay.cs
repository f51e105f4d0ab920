/*
 * Relay actuator whose state, lock and update date travel in XML as raw strings. Typed properties
 * expose them and convert on every access. Writing State stores the lowercase enum name, Lock
 * stores True or False, and UpdatedDate stores round-trip text.
 */
namespace Valnelix.Rest.Core.DataModel.Services.Actuators
{
    using global::System;
    using global::System.Xml.Serialization;

    [Serializable]
    [XmlRoot("relay")]
    [XmlType("relay")]
    public class Relay : Actuator
    {
        [XmlElement("updated_date")]
        public string _UpdatedDate { get; set; }
        [XmlIgnore]
        public RelayState State
        {
            get 
            {
                // Empty state text reads as NotSet; other text is parsed case-insensitively, and a
                // name missing from RelayState throws ArgumentException.
                if (String.IsNullOrEmpty(_State))
                    return RelayState.NotSet;

                return (RelayState)Enum.Parse(typeof(RelayState), _State, true); 
            }
            set 
            {
                if (value == RelayState.NotSet)
                {
                    _State = null;
                    return;
                }

                // The lowercase text still reads back, since Enum.Parse here ignores case.
                _State = value.ToString().ToLower();
            }
        }

        [XmlElement("state")]
        public string _State { get; set; }

        [XmlIgnore]
        public bool? Lock
        {
            get 
            {
                if (String.IsNullOrEmpty(_Lock))
                    return null;
                
                // bool.ToString writes True or False, which reads back after lowercasing; any
                // other non-empty text, such as yes, reads as false.
                return _Lock.ToLower() == "true"; 
            }
            set 
            {
                if (value == null)
                {
                    _Lock = null;
                    return;
                }

                _Lock = value.ToString();
            }
        }

        [XmlElement("lock")]
        public string _Lock { get; set; }

        [XmlElement("delegation_strategy")]
        public RelayDelegationStrategy DelegationStrategy { get; set; }
        /// <summary>
        /// Typed update date; it is written in the round-trip format and parsed with the current
        /// culture's format.
        /// </summary>
        [XmlIgnore]
        public DateTime? UpdatedDate
        {
            get
            {
                // Null or empty text gives null; unreadable text makes the getter throw
                // FormatException.
                if (!String.IsNullOrEmpty(_UpdatedDate))
                    return DateTime.Parse(_UpdatedDate);

                return null;
            }
            set
            {
                if (value == null)
                {
                    _UpdatedDate = null;
                    return;
                }

                _UpdatedDate = value.Value.ToString("o");
            }
        }
    }
}
