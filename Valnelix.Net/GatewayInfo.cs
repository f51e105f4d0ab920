/*
 * Fetches a gateway's XML beacon, either from a remote announce service by gateway id or from the
 * gateway itself by IP address. It turns the beacon into a SmileInfo when the product text
 * contains "smile" and into a StretchInfo otherwise. Both request methods go through GetXmlRequest
 * and read the same child elements of /beacon. On any failure they return null, and the catch
 * blocks trace the error message.
 */
using System;
using System.Xml;
using Valnelix.Debug;
using Valnelix.IO.Remote;

namespace Valnelix.Net
{
	public class GatewayInfo
	{
		public string Product;
		public DateTime Date;
		public string WLanIP;
		public string LanIP;
		public string Id;
		public string Version;
		public string RestRoot;
		public string IP;

		public GatewayInfo(string id)
		{
			Id = id;
		}

		/// <summary>
		/// A value whose third character is '-' has a two-digit year, so "20" is prefixed before
		/// DateTime.Parse. A string shorter than three characters throws IndexOutOfRangeException.
		/// </summary>
		public static DateTime ParseDate(string sdt)
		{
			if (sdt[2]=='-')
				sdt = "20"+sdt;
			return DateTime.Parse(sdt);
		}

		public static XmlDocument GetXmlRequest(string gwayid, string url)
		{
			string trace = String.IsNullOrEmpty(gwayid)?"GatewayInfo":"Gateway "+gwayid;

			if (Settings.PWSettings.TraceToWindow)
				Tracing.Trace(trace, gwayid, "GET: {0}", url);
			string xml = Http.GetRequest(url, true);
			if (xml == null)
				return null;
			if (Settings.PWSettings.TraceToWindow)
				Tracing.Trace(trace, gwayid, "DATA: {0}", xml);
			System.Threading.Thread.Sleep(50); // delay for comm errors
			// A response with no XML declaration gets one prepended, so LoadXml sees a complete
			// document. Parse errors are swallowed and give null.
			if (!xml.Trim().StartsWith("<?xml"))
				xml = "<?xml version=\"1.0\"?>\r\n"+xml;
			var doc = new XmlDocument();
			// With no resolver, loading does not fetch external DTDs or entities.
			doc.XmlResolver = null;
			try
			{
				doc.LoadXml(xml);
				return doc;
			}
			catch (Exception)
			{}
			return null;
		}

		public static GatewayInfo RequestBeacon(string gwayid)
		{
			try
			{
				var doc = GetXmlRequest(gwayid,"https://auth.gateway.example/announce/"+gwayid);
				if (doc == null)
					return null;				

				var node = doc.DocumentElement.OwnerDocument.SelectSingleNode("/beacon");

				// A missing element makes SelectSingleNode return null, and the InnerText that
				// follows then throws. The catch below turns that into a traced null result.
				var product = node.SelectSingleNode("product").InnerText.Trim().ToLower();
				GatewayInfo gwi;
				if (product.Contains("smile"))
					gwi = new SmileInfo(gwayid);
				else
					gwi = new StretchInfo(gwayid);
				gwi.Date = ParseDate(node.SelectSingleNode("server_timestamp").InnerText).ToLocalTime();

				gwi.Product = product;
				gwi.Version = node.SelectSingleNode("version").InnerText.Trim().ToLower();
				gwi.RestRoot = node.SelectSingleNode("rest_root").InnerText.Trim();
				gwi.LanIP = node.SelectSingleNode("lan_ip").InnerText.Trim();
				gwi.WLanIP = node.SelectSingleNode("wifi_ip").InnerText.Trim();
				// LanIP is the default address. A non-empty WiFi address replaces it unless it
				// equals the fixed address excluded here.
				if (gwi.LanIP != null)
					gwi.IP = gwi.LanIP;
				if (!String.IsNullOrEmpty(gwi.WLanIP) && gwi.WLanIP != "192.168.40.40")
					gwi.IP = gwi.WLanIP;

				return gwi;
			}
			catch (Exception ex)
			{
				Tracing.Trace("GatewayInfo", gwayid, "RequestBeacon: {0}", ex.Message);
			}
			return null;
		}

		public static GatewayInfo RequestInfo(string gwayip)
		{
			try
			{
				var doc = GatewayInfo.GetXmlRequest(gwayip, String.Format("http://{0}/configuration/beacon", gwayip));
				if (doc == null)
					return null;				

				var node = doc.DocumentElement.OwnerDocument.SelectSingleNode("/beacon");

				var product = node.SelectSingleNode("product").InnerText.Trim().ToLower();
				GatewayInfo gwi;
				if (product.Contains("smile"))
					gwi = new SmileInfo(gwayip);
				else
					gwi = new StretchInfo(gwayip);
				// Unlike RequestBeacon, Date is the local fetch time, Product and Version keep
				// their original case, and IP is the address that was asked.
				gwi.Date = DateTime.Now;
				gwi.Product = node.SelectSingleNode("product").InnerText.Trim();
				gwi.Version = node.SelectSingleNode("version").InnerText.Trim();
				gwi.RestRoot = node.SelectSingleNode("rest_root").InnerText.Trim();
				gwi.LanIP = node.SelectSingleNode("lan_ip").InnerText.Trim();
				gwi.WLanIP = node.SelectSingleNode("wifi_ip").InnerText.Trim();
				gwi.IP = gwayip;

				return gwi;
			}
			catch  (Exception ex)
			{
				Tracing.Trace("GatewayInfo", gwayip, "RequestInfo: {0}", ex.Message);
			}
			return null;
		}
	}
}
