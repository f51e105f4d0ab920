/*
 * Holds identifying and network details of a Smile device; the constructor sets only Id, leaving
 * other fields null or default.
 */
using System;
using System.Xml.Serialization;

namespace Valnelix.Core
{
    public class SmileInfo
    {
        public string Product;
        public DateTime Date;

        public string WLanIP;
        public string LanIP;
        public string Id;
        public string Version;
        public string RestRoot;
        public string IP;

        public SmileInfo(string id)
        {
            Id = id;
        }
    }
}
