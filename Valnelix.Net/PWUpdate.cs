/*
 * Runs the license client. It holds the license hash and builds XML requests, stamping each with
 * version, date, instance and either the hash or the current session. It then seals the request
 * with an MD5 token computed over the Date attribute and the lengths of all text values. Responses
 * are checked for an Error element and, when a schema is given, for schema validity and a matching
 * token. Validate applies the results to PWSettings: beta levels, feature hash, per-feature
 * expiration dates, queued actions and the update and upload URLs. Session, URLs and error fields
 * are shared between calls, so Validate must run before requests that rely on the session or
 * UpdateUrl.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Xml;
using System.Diagnostics;
using System.Reflection;

using Microsoft.Win32;

using Valnelix.Settings;
using Valnelix.Net.PTE;
using Valnelix.Net.PTE.Objects;


namespace Valnelix.Net
{
	public class PWLicense
	{
		private String _key;
		private String _hash;
		private String _uuid;

		/// <summary>
		/// A 64-character setting is taken as an already computed hash and the raw key is left
		/// empty. Any other value is hashed, and Hash gives "" for every length but 29.
		/// </summary>
		public PWLicense()
		{
			String key = PWSettings.ApplicationLicense;
			String uuid = PWSettings.ApplicationLicenseUUid;
			if (key.Length == 64)
			{
				_hash = key;
				_key = "";
			}
			else
			{
				_key = key;
				_hash = Hash(_key);
			}

			_uuid = uuid;

			session = "";
			language = PWSettings.Language;
			version = "1.0";
		}

		public static String Hash(String key)
		{
			// Only 29-character keys are hashed; the result concatenates two digests, which is why
			// the constructor treats 64-character values as a finished hash.
			if (key.Length != 29)
				return "";
			else
				return Valnelix.Util.PWBin.MD5("xx" + key) + Valnelix.Util.PWBin.MD5(Valnelix.Util.PWBin.Reverse("yy" + key));
		}

		public static String Sum(String key, String seed)
		{
			return Sum(key, seed, seed);
		}

		/// <summary>
		/// Dashes are removed and 25 characters must remain, for example 29 minus four dashes. The
		/// positions of the first 23 characters in extendedseed are summed, and any character not
		/// found gives "". The two checksum characters are then seed[sum / seedlen] and seed[sum %
		/// seedlen]: a sum of 30 with a 27-character seed picks seed[1] and seed[3].
		/// </summary>
		public static String Sum(String key, String seed, String extendedseed)
		{
			key = key.Replace("-","");
			if (key.Length != 25)
				return "";
			int sum = 0;
			int idx;
			for (int i=0;i<23;i++)
			{
				Char ch = key[i];
				idx = extendedseed.IndexOf(ch);
				if (idx < 0)
					return "";
				sum += idx;
			}
			int seedlen = seed.Length;
			Char a = seed[(int)Math.Floor((double)sum/(double)seedlen)];
			Char b = seed[sum%seedlen];
			return a.ToString()+b.ToString();
		}

		/// <summary>
		/// The last two characters, from index 27, must equal the checksum under either seed pair.
		/// A longer key makes Substring(27) longer than two characters, so it never matches.
		/// </summary>
		public static Boolean CheckSum(String key)
		{
			if (key.Length < 29)
				return false;
			String cksum = Sum(key, LICENSE_SEED_STRING1);
			if (cksum == key.Substring(27))
				return true;
			cksum = Sum(key, LICENSE_SEED_STRING2, LICENSE_SEED_STRING_EXTENDED);
			if (cksum == key.Substring(27))
				return true;

			return false;
		}

		static String XML_TOKEN_SECRET = "XML_TOKEN_SECRET_PLACEHOLDER";
		/// <summary>
		/// Builds the token from the characters at even positions of the secret: "abcdef" would
		/// give "ace". Token2 does the same with FEATURE_SECRET.
		/// </summary>
		internal static String Token
		{
			get {
				String token = "";
				for (int i=0;i<XML_TOKEN_SECRET.Length;i+=2)
				{
					token = token + XML_TOKEN_SECRET[i];
				}
				return token;
			}
		}
		static String FEATURE_SECRET = "FEATURE_SECRET_PLACEHOLDER";
		internal static String Token2
		{
			get
			{
				String token = "";
				for (int i = 0; i < FEATURE_SECRET.Length; i += 2)
				{
					token = token + FEATURE_SECRET[i];
				}
				return token;
			}
		}
		/// <summary>
		/// Create the token from the Date attribute and the lengths of all text values
		/// Dates are taken as is, so use only one dateformat
		/// </summary>
		public static String Tokenize(XmlElement pvRoot, String token)
		{
			String val = pvRoot.Attributes["Date"].Value;
			val += ConcatinateValues(pvRoot);
			val = token + val + token;
			return Valnelix.Util.PWBin.MD5(val);
		}

		/// <summary>
		/// use the secret token from license
		/// </summary>
		public static String Tokenize(System.Xml.XmlElement pvRoot)
		{
			return Tokenize(pvRoot, PWLicense.Token);
		}

		/// <summary>
		/// The negated class removes every character except whitespace, commas and ASCII letters
		/// and digits, so "a-b c!" becomes "ab c", counted as 4.
		/// </summary>
		static private Regex _nonTokenChars = new Regex(@"[^\s,a-z,A-Z,0-9]*", RegexOptions.Compiled);

		/// <summary>
		/// Walks child nodes depth first and appends the decimal length of each filtered text or
		/// CDATA value. &lt;A&gt;ab&lt;/A&gt;&lt;B&gt;hello&lt;/B&gt; yields "25", and values that
		/// filter to nothing add nothing. Text directly inside a Token element is skipped, so
		/// writing the token never changes the token. Attributes are not counted.
		/// </summary>
		public static String ConcatinateValues(System.Xml.XmlElement pvParent)
		{
			StringBuilder str = new StringBuilder();
			foreach(System.Xml.XmlNode node in pvParent.ChildNodes)
			{
				switch (node.NodeType)
				{
					case XmlNodeType.Element:
						str.Append(ConcatinateValues((XmlElement)node));
						break;
					case XmlNodeType.Text:
						if (pvParent.Name != "Token")
						{
							String val = _nonTokenChars.Replace(node.Value, "");
							if (val.Length > 0)
							{
								str.Append(val.Length);
							}
						}
						break;
					case XmlNodeType.CDATA:
						if (pvParent.Name != "Token")
						{
							String val = _nonTokenChars.Replace(node.Value, "");
							if (val.Length > 0)
							{
								str.Append(val.Length);
							}
						}
						break;
				}
			}
			return str.ToString();
		}

		/// <summary>
		/// Validate the document,. by trashing the <Token> element and compare it to the generate token value
		/// </summary>
		public static Boolean VerifyXML(XmlDocument doc)
		{
			// Recomputes the token with Token and compares it to the text of the Token child of
			// the root. A document without that element leaves xTokenInfo null, and reading it
			// throws.
			String rootname = doc.DocumentElement.Name;

			XmlNode xTokenInfo = doc.SelectSingleNode("/" + rootname + "/Token");
			String tokenout = Tokenize(doc.DocumentElement);
			return (tokenout == xTokenInfo.InnerText);
		}

		/// <summary>
		/// Lets a caller add elements to a validation request before it is sent; returning false
		/// makes Validate stop and return false with no request made.
		/// </summary>
		public delegate bool AddExtraXML(XmlElement parent, PWLicense lic, object tag);

		/// <summary>
		/// Static, so it holds the raw text of the last response made by any instance.
		/// </summary>
		private static String _lastResponseData = "";

		public String hash { get { return _hash; } }

		/// <summary>
		/// Attributes and the LicenseInfo or Session element are added first, and the token is
		/// computed last, because the token covers Date and every text length. Anything added
		/// afterwards would no longer match. An existing Token element is reused, and its own text
		/// is excluded from the count.
		/// </summary>
		public void FinalizeXML(System.Xml.XmlElement root, String sess, String token)
		{
			language = PWSettings.Language;
			XmlEditor.AddAttribute(root, "Version", version);
			XmlEditor.AddAttribute(root, "Language", language);
            XmlEditor.AddAttribute(root, "Release", Valnelix.Util.PWFormat.ISODateTimeString(PWSettings.ApplicationBuildVersion));
            XmlEditor.AddAttribute(root, "Date", Valnelix.Util.PWFormat.ISODateStringTZ(DateTime.Now));
			XmlEditor.AddAttribute(root, "Instance", PWSettings.ApplicationLicenseUUid);
			if (PWSettings.ApplicationBrandName.Length > 0)
			{
				XmlEditor.AddAttribute(root, "Brand", PWSettings.ApplicationBrandName);
			}
			if (sess == "")
			{
				XmlEditor.AddChildElementTextAtStart(root, "LicenseInfo", _hash);
			}
			else
			{
				XmlEditor.AddChildElementTextAtStart(root, "Session", sess);
			}
			System.Xml.XmlNode xToken;
			xToken = root.SelectSingleNode("Token");
			if (xToken != null)
			{
				xToken.InnerText = Tokenize(root, token);
			}
			else
			{
				XmlEditor.AddChildElementText(root, "Token", Tokenize(root, token));
			}
		}

		public void FinalizeXML(System.Xml.XmlElement root)
		{
			// Uses the current session, so a request after a successful validation carries Session
			// instead of LicenseInfo.
			FinalizeXML(root, session, Token);
		}

		public String session;
		public String version;
		public String language;
		
		public Boolean HasInternetConnection;
		public String ErrorType;
		public int ErrorCode;
		public String ErrorMessage;
		public String ValidationUrl;
		public String UpdateUrl;
		public String UploadUrl;

		public void ClearError()
		{
			ErrorType = "";
			ErrorCode = 0;
			ErrorMessage = "";
		}

		/// <summary>
		/// Each failure path sets the error fields and returns null. An empty reply is treated as
		/// no connection, with the Http exception message copied when one exists. Then come
		/// unparsable XML and an /Error/Code reply from the server. Only when resultschema is given
		/// are schema validity and the token checked and the session replaced; unchecked calls
		/// return any parseable non-error reply.
		/// </summary>
		public System.Xml.XmlDocument PostRequest(String url, System.Xml.XmlDocument doc, string resultschema)
		{
			ClearError();
			XmlEditor.ToString(doc);
			FinalizeXML(doc.DocumentElement);
			XmlEditor.ToString(doc);
			_lastResponseData = Http.XMLRequest(url, XmlEditor.ToString(doc) );
			if (_lastResponseData == "")
			{
				HasInternetConnection = false;
				ErrorType = "System";
				ErrorCode = -1;
				if (Http.lastException != null)
					ErrorMessage = Http.lastException.Message;
				else
					ErrorMessage = "";
				return null;
			}

			HasInternetConnection = true;

			XmlDocument resdoc = new XmlDocument();

			try
			{
				resdoc.LoadXml(_lastResponseData);
			}
			catch
			{
				ErrorType = "System";
				ErrorCode = -1;
				ErrorMessage = "Response error";
				return null;
			}

			XmlNode xError = resdoc.SelectSingleNode("/Error/Code");
			if (xError != null)
			{
				ErrorType = resdoc.SelectSingleNode("/Error").Attributes["Type"].InnerText;
				Int32.TryParse(xError.InnerText, out ErrorCode);
				ErrorMessage = resdoc.SelectSingleNode("/Error/Message").InnerText;
				return null;
			}

			if (resultschema != null)
			{
				String err;
				if (!XmlValidator.Validate(_lastResponseData, resultschema, out err))
				{
					ErrorType = "System";
					ErrorCode = -1;
					ErrorMessage = "Schema validation failed";
					return null;
				}

				if (!VerifyXML(resdoc))
				{
					ErrorType = "System";
					ErrorCode = 98;
					ErrorMessage = "Token error";
					return null;
				}
				// The server-issued session is what later FinalizeXML calls send in place of the
				// license hash.
				session = resdoc.SelectSingleNode(resdoc.DocumentElement.Name + "/Session").InnerText;
			}

			return resdoc;
		}

		private String _usedUrlToValidate = "";
		String _lastValidationType = "";
		/// <summary>
		/// Starts an hour back so the first Validate call never falls inside the two-minute reuse
		/// window.
		/// </summary>
		DateTime _lastValidation = DateTime.Now.AddHours(-1.0);

		/// <summary>
		/// For validating an existing license
		/// </summary>
		public Boolean Validate(String validationurl)
		{
			return Validate(validationurl, "", null, null);
		}
		public Boolean Validate(String validationurl, String type)
		{
			return Validate(validationurl, type, null, null);
		}

		public static bool AddFeatureLicense(XmlElement parent, PWLicense lic, object tag)
		{
			String fldata = Valnelix.Util.PWBin.MD5("xy" + tag.ToString()) + Valnelix.Util.PWBin.MD5(Valnelix.Util.PWBin.Reverse("yx" + tag.ToString()));
			XmlEditor.AddChildElementText(parent, "FeatureInfo", fldata);
			return true;
		}

		public Boolean RegisterFeature(string feature)
		{
			return Validate(null, "RegisterFeature", 
                new AddExtraXML(AddFeatureLicense),
				feature
				);
		}

		/// <summary>
		/// A null URL reuses the stored ValidationUrl. An explicit URL is stored and remembered for
		/// CheckForUpdates.
		/// </summary>
		public Boolean Validate(String validationurl, String type, AddExtraXML cb, Object tag)
		{
			if (validationurl == null)
				validationurl = ValidationUrl;
			else
				_usedUrlToValidate = ValidationUrl = validationurl;

			// A repeat of the same type within two minutes of a successful validation returns true
			// without a request; failures clear the session, so they are never reused.
			if ((session != "") && (_lastValidationType == type))
			{
				if (DateTime.Now.Subtract(_lastValidation).TotalMinutes < 2)
				{
					return true;
				}
			}

			_lastValidationType = type;
			// Cleared before sending so the request carries the license hash rather than an old
			// session.
			session = "";

			ClearError();
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?><ValidationRequest3 Version=\"1.0\" Language=\"" + this.language + "\"></ValidationRequest3>");
			XmlEditor.ToString(doc);

			if (type != "")
			{
				XmlEditor.AddAttribute(doc.DocumentElement, "Type", type);
			}
			if (cb != null)
			{
				if (!cb(doc.DocumentElement, this, tag))
				{
					ClearError();
					return false;
				}
			}

			XmlEditor.ToString(doc);

			XmlElement xSoftware = XmlEditor.AddAttribute(doc.DocumentElement, "Software", "Product", PWSettings.ApplicationProductName);
            XmlEditor.AddAttribute(xSoftware, "Version", Valnelix.Util.PWFormat.ISOUTCDateString(PWSettings.ApplicationBuildVersion));
            XmlEditor.AddAttribute(xSoftware, "Brand", Constants.BRANDNAME);
            XmlEditor.AddAttribute(xSoftware, "Features", PWSettings.ApplicationFeatures);
            XmlEditor.AddAttribute(xSoftware, "Instance", PWSettings.ApplicationLicenseUUid);

			// The ValidationService schema makes PostRequest check the token and set the session
			// before any of the fields below are read.
			XmlDocument resdoc = PostRequest(validationurl, doc, XMLSchemas.ValidationService);

			if (resdoc == null)
				return false;

			String brand = resdoc.SelectSingleNode("/ValidationService").Attributes["Brand"].Value;
			int oldsoftwarelevel = PWSettings.BetaSoftwareLevel;
			PWSettings.BetaFirmwareLevel = int.Parse(resdoc.SelectSingleNode("/ValidationService/FirmwareLevel").InnerText);
			PWSettings.BetaSoftwareLevel = int.Parse(resdoc.SelectSingleNode("/ValidationService/SoftwareLevel").InnerText);
			// When the beta software level first becomes positive, the request is repeated once
			// with the reuse check disabled. The repeat sees a nonzero old level, so it does not
			// recurse again.
			if (oldsoftwarelevel == 0 && PWSettings.BetaSoftwareLevel > 0)
			{
				_lastValidationType = "";
				return Validate(validationurl, type, cb, tag);
			}
			String hashstring = resdoc.SelectSingleNode("/ValidationService/Hash").InnerText;
			// The returned hash becomes ApplicationFeatures, which the next request sends in its
			// Features attribute.
			PWSettings.ApplicationFeatures = hashstring;

			String features = PWSettings.AllowedFeatures;
            XmlNodeList flist = resdoc.SelectNodes("/ValidationService/Features/Feature");

			// Each character of each Feature text is found in AllowedFeatures. It is recorded
			// under the character plus its two-digit position with that feature's expiration, or
			// MaxValue when the date is missing or unparsable. The matched position is then masked
			// with "*", so a repeated letter finds its next occurrence. With "ABA" and text "AA",
			// the keys are "A00" and "A02" and features ends as "*B*".
			Dictionary<string, DateTime> expirations = new Dictionary<string, DateTime>(flist.Count);

			DateTime expirationDate;
			foreach (XmlNode node in flist)
			{

				if (node.Attributes.GetNamedItem("expiration_date") == null
					|| !DateTime.TryParse(node.Attributes.GetNamedItem("expiration_date").Value, out expirationDate))
					expirationDate = DateTime.MaxValue;

				String txt = node.InnerText;

				foreach (Char c in txt)
				{
					String ckey = c.ToString();

					if (!expirations.ContainsKey(ckey) || expirations[ckey] < expirationDate)
					{
						int idx = features.IndexOf(c);
						if (idx >= 0)
						{
							expirations[ckey + string.Format("{0:00}", idx)] = expirationDate;

							if (idx == 0)
								features = "*" + features.Substring(1);
							else if (idx == features.Length - 1 )
								features = features.Substring(0, idx) + "*";
							else
								features = features.Substring(0, idx) + "*" + features.Substring(idx + 1);
						}
					}
				}
			}

			PWSettings.ApplicationFeatureExpirationDates = expirations;
			
			// Listeners run after the expirations are stored, but before actions and server URLs
			// are updated.
			if (OnLicenseUpdate != null)
				OnLicenseUpdate(this);


			XmlNodeList xActions = resdoc.SelectNodes("/ValidationService/Actions/Action");
			if (xActions != null)
			{
				foreach (XmlNode action in xActions)
				{
					PWSettings.EnqueuePortalAction(action.InnerText);
				}
			}

			String updateurl = resdoc.SelectSingleNode("/ValidationService/UpdateServer").InnerText;
			PWSettings.UpdateUrl = updateurl;
			UpdateUrl = updateurl;

            String uploadurl = resdoc.SelectSingleNode("/ValidationService/UploadServer").InnerText;
			PWSettings.UploadUrl = uploadurl;
			UploadUrl = uploadurl;
			// Set only after every step has succeeded, which starts the two-minute reuse window.
			_lastValidation = DateTime.Now;

			return true;
		}

		/// <summary>
		/// With no schema, any parseable non-error reply counts as connected; PostRequest also sets
		/// HasInternetConnection.
		/// </summary>
		public Boolean CheckServerConnection()
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?><ConnectionTest Version=\"1.0\" Language=\"" + this.language + "\"></ConnectionTest>");
			doc = PostRequest(PWSettings.ValidationUrl + "/static/"+Constants.CONNECTIONTESTXML, doc, null);
			return (doc != null);
		}

		public Boolean GetFeatureNames()
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?><FeatureNamesRequest Version=\"1.0\" Language=\"" + this.language + "\"></FeatureNamesRequest>");
			doc = PostRequest(PWSettings.ValidationUrl + "/static/"+Constants.FEATURESXML, doc, null);
			if (doc == null)
				return false;

			// The whole response is stored as XML text; no schema or token check is applied.
			PWSettings.ApplicationFeatureNamesXml = doc.OuterXml;
			return true;
		}

		public XmlDocument CheckForUpdates(XmlDocument doc)
		{
			// When the last explicit validation used a different URL, it validates against
			// UpdateUrl first, which also makes UpdateUrl the stored ValidationUrl.
			if ((this._usedUrlToValidate != this.UpdateUrl) && !Validate(this.UpdateUrl))
			{
				return null;
			}
			XmlDocument resdoc = PostRequest(this.UpdateUrl, doc, XMLSchemas.UpdateResponse);
			if (resdoc == null)
				return null;

			return resdoc;
		}

		public bool Register(String validationurl, AddExtraXML cb, String type)
		{
			ClearError();
			// Validate's return value is ignored; success is judged only by ErrorCode being 0
			// afterwards. A cached validation leaves it at 0 from ClearError.
			Validate(validationurl, type, cb, null);
			return (ErrorCode == 0);
		}

		public void SendCrashReport(String reporturl, Exception e)
		{
			// Every exception is swallowed so that reporting a crash cannot raise a second one;
			// PostRequest finalizes and tokenizes the report.
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?><CrashReport Version=\"1.0\" Language=\"" + PWSettings.Language + "\"></CrashReport>");
				AddSystemInfo(doc.DocumentElement);

				XmlElement xApp = XmlEditor.AddChildElement(doc.DocumentElement, "Application");
                XmlEditor.AddAttribute(xApp, "Version", Valnelix.Util.PWFormat.ISOUTCDateString(PWSettings.ApplicationBuildDateUTC));
				XmlEditor.AddChildElementData(xApp, "File", Assembly.GetEntryAssembly().Location);
				XmlEditor.AddChildElementData(xApp, "Message", e.Message);
				XmlEditor.AddChildElementData(xApp, "Source", e.Source);
				XmlEditor.AddChildElementData(xApp, "Trace", e.StackTrace);

				PostRequest(reporturl, doc, null);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Writes the same report as SendCrashReport, but without FinalizeXML, so it carries no
		/// Date or Token. Repeated calls append one document after another to the file.
		/// </summary>
		public void WriteCrashReport(String reportpath, Exception e)
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?><CrashReport Version=\"1.0\" Language=\"" + PWSettings.Language + "\"></CrashReport>");
				AddSystemInfo(doc.DocumentElement);

				XmlElement xApp = XmlEditor.AddChildElement(doc.DocumentElement, "Application");
                XmlEditor.AddAttribute(xApp, "Version", Valnelix.Util.PWFormat.ISOUTCDateString(PWSettings.ApplicationBuildDateUTC));
				XmlEditor.AddChildElementData(xApp, "File", System.Reflection.Assembly.GetEntryAssembly().Location);
				XmlEditor.AddChildElementData(xApp, "Message", e.Message);
				XmlEditor.AddChildElementData(xApp, "Source", e.Source);
				XmlEditor.AddChildElementData(xApp, "Trace", e.StackTrace);

				File.AppendAllText(reportpath, XmlEditor.ToString(doc));
			}
			catch
			{
			}
		}


		/// <summary>
		/// AddSystemInfo
		/// </summary>
		public XmlElement AddSystemInfo(XmlElement root)
		{
			// Platform, Version (major.minor) and Subversion (build number) each get a Text value
			// through the four-argument AddAttribute, under the OSVersion element.
			XmlElement xSystemInfo = XmlEditor.AddChildElement(root, "SystemInfo");

			XmlElement xOsVersion = XmlEditor.AddChildElement(xSystemInfo, "OSVersion");
			XmlEditor.AddAttribute(xOsVersion, "Text", Environment.OSVersion.ToString());
			XmlEditor.AddAttribute(xOsVersion, "Platform", "Text", Environment.OSVersion.Platform.ToString());
			XmlEditor.AddAttribute(xOsVersion, "Version", "Text", Environment.OSVersion.Version.Major.ToString() + "." + Environment.OSVersion.Version.Minor.ToString());
			XmlEditor.AddAttribute(xOsVersion, "Subversion", "Text", Environment.OSVersion.Version.Build.ToString());
			return xSystemInfo;
		}

		public bool ValidateUpload(XmlDocument doc)
		{
			// Finalizes the document in place, adding the stamp and token, then checks it against
			// the UploadData schema; nothing is sent.
			FinalizeXML(doc.DocumentElement);
			String err;
			bool bRet = XmlValidator.Validate(doc.OuterXml, XMLSchemas.UploadData, out err);
			return bRet;

		}
		public String UploadResponseSchema { get { return XMLSchemas.UploadResponse; } }

		public delegate void LicenseUpdateHandler(PWLicense lic);

		/// <summary>
		/// Static, so handlers hear validations from every instance.
		/// </summary>
		public static event LicenseUpdateHandler OnLicenseUpdate;

		/// <summary>
		/// SEED1 serves as both alphabet and checksum source. SEED2 is indexed through the
		/// one-character-longer EXTENDED alphabet.
		/// </summary>
		private static String LICENSE_SEED_STRING1 = "NRKP4M879WV6QH2FDSXGJT3L15C";
		private static String LICENSE_SEED_STRING2 = "NRKP4M879WV6QH2FDSXGJT3L1C";
		private static String LICENSE_SEED_STRING_EXTENDED = "NRKP4M879WV6QH2FDSXGJT3L1CE";

	}
}

namespace Valnelix.Net
{
	/// <summary>
	/// Loads the XML schema texts passed to XmlValidator.Validate from the embedded resource
	/// "Valnelix.Net.XMLSchemas". The ResourceManager is created on first use. A null Culture makes
	/// lookups use the current UI culture.
	/// </summary>
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
	internal class XMLSchemas
	{

		private static global::System.Resources.ResourceManager resourceMan;

		private static global::System.Globalization.CultureInfo resourceCulture;

		[global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		internal XMLSchemas()
		{
		}
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (object.ReferenceEquals(resourceMan, null))
				{
					global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Valnelix.Net.XMLSchemas", typeof(XMLSchemas).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}

		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Globalization.CultureInfo Culture
		{
			get
			{
				return resourceCulture;
			}
			set
			{
				resourceCulture = value;
			}
		}

		/// <summary>
		///   Looks up a localized string similar to &lt;?xml version=&quot;1.0&quot; encoding=&quot;utf-8&quot;?&gt;
		///&lt;xs:schema attributeFormDefault=&quot;unqualified&quot; elementFormDefault=&quot;qualified&quot; xmlns:xs=&quot;http://www.w3.org/2001/XMLSchema&quot;&gt;
		///
		///	&lt;xs:element name=&quot;UpdateResponse&quot;&gt;
		///		&lt;xs:complexType&gt;
		///			&lt;xs:sequence&gt;
		///				&lt;xs:element name=&quot;Type&quot; type=&quot;xs:string&quot;/&gt;
		///				&lt;xs:element name=&quot;Version&quot; type=&quot;xs:string&quot;/&gt;
		///				&lt;xs:element name=&quot;Location&quot; type=&quot;xs:anyURI&quot;/&gt;
		///				&lt;xs:element name=&quot;TimeStamp&quot; type=&quot;xs:dateTime&quot;/&gt;
		///				&lt;xs:element name=&quot;Token&quot;/&gt;
		///			&lt;/xs:sequence&gt;
		///			&lt;xs:attribute nam [rest of string was truncated]&quot;;.
		/// </summary>
		internal static string UpdateResponse
		{
			get
			{
				return ResourceManager.GetString("UpdateResponse", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to &lt;?xml version=&quot;1.0&quot; encoding=&quot;utf-8&quot;?&gt;
		///&lt;xs:schema attributeFormDefault=&quot;unqualified&quot; elementFormDefault=&quot;qualified&quot; xmlns:xs=&quot;http://www.w3.org/2001/XMLSchema&quot;&gt;
		///
		///	&lt;xs:element name=&quot;DataUploadRequest&quot;&gt;
		///		&lt;xs:complexType&gt;
		///			&lt;xs:sequence&gt;
		///				&lt;xs:element name=&quot;LabSessions&quot; type=&quot;LabSessionsDataX&quot; minOccurs=&quot;0&quot; maxOccurs=&quot;1&quot;/&gt;
		///			&lt;/xs:sequence&gt;
		///			&lt;xs:attribute name=&quot;Type&quot; use=&quot;optional&quot;/&gt;
		///			&lt;xs:attribute name=&quot;Release&quot; t [rest of string was truncated]&quot;;.
		/// </summary>
		internal static string UploadData
		{
			get
			{
				return ResourceManager.GetString("UploadData", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to &lt;?xml version=&quot;1.0&quot; encoding=&quot;utf-8&quot;?&gt;
		///&lt;xs:schema attributeFormDefault=&quot;unqualified&quot; elementFormDefault=&quot;qualified&quot; xmlns:xs=&quot;http://www.w3.org/2001/XMLSchema&quot;&gt;
		///
		///	&lt;xs:element name=&quot;UploadResponse&quot;&gt;
		///		&lt;xs:complexType&gt;
		///			&lt;xs:simpleContent&gt;
		///				&lt;xs:extension base=&quot;xs:string&quot;&gt;
		///					&lt;xs:attribute name=&quot;Version&quot; use=&quot;required&quot;&gt;
		///						&lt;xs:simpleType&gt;
		///							&lt;xs:restriction base=&quot;xs:string&quot;&gt;
		///								&lt;xs:pattern value=&quot;1.0&quot;/&gt;
		///							&lt;/xs:restriction&gt;
		///						&lt;/xs:simpleType&gt;
		///				 [rest of string was truncated]&quot;;.
		/// </summary>
		internal static string UploadResponse
		{
			get
			{
				return ResourceManager.GetString("UploadResponse", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to &lt;?xml version=&quot;1.0&quot; encoding=&quot;utf-8&quot;?&gt;
		///&lt;xs:schema xmlns:xs=&quot;http://www.w3.org/2001/XMLSchema&quot;&gt;
		///
		///	&lt;xs:element name=&quot;ValidationService&quot;&gt;
		///		&lt;xs:complexType&gt;
		///			&lt;xs:all&gt;
		///				&lt;xs:element name=&quot;Hash&quot; type=&quot;xs:string&quot;/&gt;
		///				&lt;xs:element name=&quot;Features&quot;&gt;
		///					&lt;xs:complexType&gt;
		///						&lt;xs:all&gt;
		///							&lt;xs:element name=&quot;Feature&quot; maxOccurs=&quot;unbounded&quot;&gt;
		///								&lt;xs:complexType&gt;
		///									&lt;xs:simpleContent&gt;
		///										&lt;xs:extension base=&quot;xs:string&quot;&gt;
		///											&lt;xs:attribute name=&quot;expi [rest of string was truncated]&quot;;.
		/// </summary>
		internal static string ValidationService
		{
			get
			{
				return ResourceManager.GetString("ValidationService", resourceCulture);
			}
		}
	}
}
