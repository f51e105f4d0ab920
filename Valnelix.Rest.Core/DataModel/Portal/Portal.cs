/*
 * Bundles a gateway, a URL list and a license under one portal root for XML serialization, each as
 * a child element. The type holds data only and has no behavior.
 */
using System;
using System.Xml.Serialization;

using Valnelix.Rest.Core.DataModel.DirectObjects.Licenses;
using Valnelix.Rest.Core.DataModel.Clients.Gateways;
namespace Valnelix.Rest.Core.DataModel.Portal {
    /// <summary>
    /// 
    /// </summary>
    [Serializable()]
    [XmlType("portal")]
    [XmlRoot("portal")]
    public class Portal {

        #region Public Properties

        [XmlElement("gateway")]
        public Gateway Gateway { get; set; }

        [XmlElement("url_list")]
        public UrlList UrlList { get; set; }

        [XmlElement("license")]
        public License License { get; set; }

        #endregion Public Properties

    }
}
