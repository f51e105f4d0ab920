/*
 * Maps a personal_information element to eight string properties, one per child element, with no
 * parsing or checks. House number and postal code stay text, so values with letters or spaces keep
 * their form. An absent element leaves its property null.
 */
using System;
using System.Net.NetworkInformation;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.DirectObjects
{
    [Serializable]
    [XmlType("personal_information")]
    [XmlRoot("personal_information")]
    public class PersonalInformation
    {
        [XmlElement("first_name")]
        public string FirstName { get; set; }

        [XmlElement("surname")]
        public string Surname { get; set; }

        [XmlElement("street")]
        public string Street { get; set; }

        [XmlElement("number")]
        public string Number { get; set; }

        [XmlElement("phone")]
        public string Phone { get; set; }

        [XmlElement("postal_code")]
        public string PostalCode { get; set; }

        [XmlElement("city")]
        public string City { get; set; }

        [XmlElement("country")]
        public string Country { get; set; }
    }
}
