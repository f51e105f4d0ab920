/*
 * Holds what is known about one remote device and builds it from announcement XML. That covers
 * names, addresses, credentials, serial device, model and web URL. ParseAnnounceXML reads only the
 * attributes of a PWAnnounce root. ParseXML reads a PWAnnounce or PWStatus response with Host,
 * Networks and Applications children and returns a list with at most one entry. SetConnectString
 * uses the same user:password@host:port|device layout that SSHAddress parses. Parse failures are
 * caught, traced when PWSettings.TraceToWindow is set, and yield null or an empty list.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Valnelix.Settings;
using Valnelix.Net;
using Valnelix.Debug;

namespace Valnelix.IO.Remote
{
    public partial class StretchInfo
    {
        public DateTime TimeStamp;
        public string Name;
        public string Host;
        public string IPAddress;
        public string MacAddress;
        public string User;
        public string Password;
        public string Device;
        public string ConnectionString;
        public string MCMac;
        public bool StackIsUp;
        public string NCMac;
        public bool IsInUse;
        public string ClientIpAddress;
        public string Status;
        /// <summary>
        /// Set to DateTime.MinValue by the parameterless constructor.
        /// </summary>
        public DateTime LastConfigCheck;
        public string CheckSum;
        public string RestApi;
        public string WebUiUrl;
        public string Brand;
        public string Model;
        public string Originator;
        public object Custom;

        public StretchInfo() : base(null) { LastConfigCheck = DateTime.MinValue; }

        public StretchInfo(string host, string ip, string port, string mac) : base(null) {
            Name = host + "_" + port.Replace("/dev/", "");
            IPAddress = ip;
            string[] tmp = port.Split('/');
            Device = tmp[tmp.Length - 1];
            Host = host;
            MacAddress = mac.Replace("-", ":");
            Model = "stub";
            // Must follow the IPAddress and Device assignments, because the connection string is
            // built from them. The user is picked from the MAC prefix, and the password is empty.
            SetConnectString(MacAddress.StartsWith("C4:93") ? "smile" : "stretch", "");
            MCMac = NCMac = "";
        }

        public string SetConnectString(string user, string passwd)
        {
            return SetConnectString(user, passwd, Device);
        }

        public string SetConnectString(string user, string passwd, string device) {
            User = user;
            Password = passwd;
            Device = device;
            ConnectionString = User == "smile" ? string.Format("newssh://{0}:{1}@{2}:22|{3}", User, Password, IPAddress, Device) : string.Format("ssh://{0}:{1}@{2}:22|{3}", User, Password, IPAddress, Device);
            return ConnectionString;
        }

        public string PortName { get { return string.Format("{0}@{1}", Device.Replace("/dev/", ""), IPAddress); } }

        /// <summary>
        /// Whole seconds since TimeStamp, measured in local time.
        /// </summary>
        public int Age { get { return (int)DateTime.Now.Subtract(TimeStamp).TotalSeconds; } }

        public static StretchInfo ParseAnnounceXML(string owner, string xmldata)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                // A null resolver keeps the parser from fetching external resources named in the
                // document.
                doc.XmlResolver = null;
                doc.LoadXml(xmldata);
                XmlNode node = doc.SelectSingleNode("PWAnnounce");
                if (node == null) return null;
                DateTime time;
                // A missing or unparsable date attribute leaves time at DateTime.MinValue.
                if (node.Attributes.GetNamedItem("date") == null || !DateTime.TryParse(node.Attributes.GetNamedItem("date").Value.ToString(), out time))
                    time = DateTime.MinValue;
                // All five attributes are required: a missing one gives a null node, the exception
                // is caught, and null is returned. MacAddress keeps its original separators here,
                // unlike in the four-argument constructor.
                StretchInfo s = new StretchInfo {
                                                    Brand = node.Attributes.GetNamedItem("brand").InnerText,
                                                    Model = node.Attributes.GetNamedItem("product").InnerText,
                                                    Host = node.Attributes.GetNamedItem("host").InnerText,
                                                    IPAddress = node.Attributes.GetNamedItem("ipaddress").InnerText,
                                                    MacAddress = node.Attributes.GetNamedItem("macaddress").InnerText,
                                                    TimeStamp = time
                                                };
                return s;
            }
            catch (Exception ex)
            {
                if (PWSettings.TraceToWindow)
                    Tracing.Trace(owner, " --- ", ex.Message);
            }
            return null;
        }

        public static List<StretchInfo> ParseXML(string owner, string xmldata)
        {
            List<StretchInfo> stretches = new List<StretchInfo>(1);
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(xmldata);
                XmlNode node = doc.SelectSingleNode("PWAnnounce");
                // If neither root is present, node is null, the next access throws, and the empty
                // list is returned.
                if (node == null) node = doc.SelectSingleNode("PWStatus");
                DateTime time;
                if (node.Attributes.GetNamedItem("date") == null || !DateTime.TryParse(node.Attributes.GetNamedItem("date").Value.ToString(), out time))
                    time = DateTime.MinValue;

                XmlNode product = node.SelectSingleNode("Product");
                // Without a Product element no entry is produced.
                if (product == null) return stretches;
                string client = "";
                try
                {
                    XmlNode nclient = node.SelectSingleNode("Client");
                    // Client is optional; a missing element or attribute leaves an empty string.
                    client = nclient == null ? "" : nclient.Attributes["ipaddress"].Value.ToLower();
                }
                catch { }
                // The type attribute is required and is compared case-insensitively with
                // "response".
                string doctype = node.Attributes["type"].Value.ToLower();
                double version = 1.1;
                // Without a model attribute the model defaults to "slp".
                string model = product.Attributes.GetNamedItem("model") == null ? "slp" : product.Attributes.GetNamedItem("model").Value.ToLower();
                if (doctype != "response" || version < 1.0)
                {
                    if (PWSettings.TraceToWindow)
                        Tracing.Trace(owner, " --- ", "Unknown doc type or version is too old: {0}, {1}", doctype, version);
                    return stretches;
                }
                // The model must be "omnima", "smile" or Constants.SLPMODELNAME.
                if (doctype != "response" || version < 1.0 || model != "omnima" && model != "smile" && model != Constants.SLPMODELNAME)
                {
                    if (PWSettings.TraceToWindow)
                        Tracing.Trace(owner, " --- ", "Unknown model: {0}", model);
                    return stretches;
                }
                XmlNode host = node.SelectSingleNode("Host");
                string _host = host.Attributes["name"].Value;
                string _ip = host.Attributes["ipaddress"].Value;
                string _mac = host.Attributes["macaddress"].Value;
                // The serial device is fixed to ttyUSB0, and the constructor picks the user from
                // the MAC prefix. The next line then replaces the constructor's "stub" model.
                StretchInfo stretch = new StretchInfo(_host, _ip, "ttyUSB0", _mac);
                stretch.Model = model;
                stretch.ClientIpAddress = client;
                stretch.TimeStamp = time;
                XmlNodeList networks = node.SelectNodes("Networks/Network");
                // The first Network that has port, mc and nc attributes supplies the MAC values
                // and ends the loop. Elements missing one of them are traced and skipped.
                foreach (XmlNode network in networks)
                {
                    try
                    {
                        string port = network.Attributes["port"].Value;
                        string mc = network.Attributes["mc"].Value;
                        string nc = network.Attributes["nc"].Value;
                        stretch.MCMac = mc;
                        stretch.NCMac = nc;
                        break;
                    }
                    catch (Exception ex)
                    {
                        if (PWSettings.TraceToWindow)
                            Tracing.Trace(owner, " --- ", ex.Message);
                    }
                }

                XmlNodeList apps = node.SelectNodes("Applications/Application");
                foreach (XmlNode app in apps)
                {
                    try
                    {
                        // Each application is handled on its own, so a faulty entry is traced
                        // without losing the others. Names are compared in lower case.
                        switch (app.Attributes["name"].Value.ToLower())
                        {
                            case "pwstick2cli":
                                stretch.User = app.Attributes["user"].Value;
                                // Rebuilds the connection string with the announced user and a
                                // masked password.
                                stretch.SetConnectString(stretch.User, "********");
                                break;
                            case "webui":
                            case "luci": // v2.6.1
                                stretch.WebUiUrl = app.SelectSingleNode("Api").Attributes["url"].Value.ToString();
                                var _uri = new Uri(stretch.WebUiUrl);
                                stretch.WebUiUrl = String.Format("{0}://{1}:{2}/", _uri.Scheme, _uri.Host, _uri.Port);
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        if (PWSettings.TraceToWindow)
                            Tracing.Trace(owner, " --- ", ex.Message);
                    }
                }
                // Reached only when the Host element and its three attributes were present.
                stretches.Add(stretch);
            }
            catch (Exception ex)
            {
                if (PWSettings.TraceToWindow)
                    Tracing.Trace(owner, " --- ", ex.Message);
            }
            return stretches;
        }
    }
}
