/*
 * Maps an api_key XML element onto an authentication method that carries a shared_secret child
 * element.
 */
using System;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.AuthenticationMethods.ApiKeys
{
	[Serializable]
	[XmlRoot("api_key")]
	[XmlType("api_key")]
	public class ApiKey : AuthenticationMethod
	{
		[XmlElement("shared_secret")]
		public string SharedSecret { get; set; }
	}
}
