/*
 * Adds to Feature the vendor models a data subscription applies to.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Valnelix.Rest.Core.DataModel.Features
{
	[Serializable]
	[XmlRoot("data_subscription")]
	[XmlType("data_subscription")]
    public class DataSubscription : Feature
    {
		/// <summary>
		/// Each string is written as its own repeated applicable_vendor_models element.
		/// </summary>
		[XmlElement("applicable_vendor_models")]
		public List<String> ApplicableVendorModels { get; set; }
    }
}
