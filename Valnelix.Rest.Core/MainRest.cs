using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Valnelix.Rest.Core.DataModel.Clients.Gateways;
using System.IO;
using System.Xml.Serialization;
using Valnelix.Rest.Core.CommunicationsClient;
using Valnelix.Rest.Core.Helpers;
using Valnelix.Rest.Core.DataModel.DirectObjects.Users;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Threading;

namespace Valnelix.Rest.Core
{
	/// <summary>
	/// A manager class designed to connect to a Valnelix Gateway and
	/// find all services and features exposed by that Gateway.
	/// </summary>
	public partial class MainRest : Gateway, IDisposable
	{
		#region Events
		// Backing fields of the events below; the partial files raise the events through them.
		private StatusChangedEventHandler _StatusChanged;
		private StatusChangedEventHandler _DownloadStatusChanged;
		private DownloadDataCompletedEventHandler _DownloadCompleted;
		private StatusChangedEventHandler _UploadStatusChanged;
		private UploadDataCompletedEventHandler _UploadCompleted;
		private ValnelixWebRequestSent _RequestSent;
		private ValnelixWebResponseReceived _ResponseReceived;
		private ApplianceReceivedEventHandler _ApplianceReceived;
		private AppliancesReceivedEventHandler _AppliancesReceived;
		private BackupReceivedEventHandler _BackupReceived;
		private BackupsReceivedEventHandler _BackupsReceived;
		private FeatureReceivedEventHandler _FeatureReceived;
		private FeaturesReceivedEventHandler _FeaturesReceived;
		private GatewayReceivedEventHandler _GatewayReceived;
		private GatewaysReceivedEventHandler _GatewaysReceived;
		private GroupReceivedEventHandler _GroupReceived;
		private GroupsReceivedEventHandler _GroupsReceived;
		private LicenseReceivedEventHandler _LicenseReceived;
		private LicensesReceivedEventHandler _LicensesReceived;
		private LocationReceivedEventHandler _LocationReceived;
		private LocationsReceivedEventHandler _LocationsReceived;
		private ModuleReceivedEventHandler _ModuleReceived;
		private ModulesReceivedEventHandler _ModulesReceived;
		private RuleReceivedEventHandler _RuleReceived;
		private RulesReceivedEventHandler _RulesReceived;


		public event StatusChangedEventHandler StatusChanged { add { _StatusChanged += value; } remove { _StatusChanged -= value; } }
		public event StatusChangedEventHandler DownloadStatusChanged { add { _DownloadStatusChanged += value; } remove { _DownloadStatusChanged -= value; } }
		public event DownloadDataCompletedEventHandler DownloadCompleted { add { _DownloadCompleted += value; } remove { _DownloadCompleted -= value; } }
		public event StatusChangedEventHandler UploadStatusChanged { add { _UploadStatusChanged += value; } remove { _UploadStatusChanged -= value; } }
		public event UploadDataCompletedEventHandler UploadCompleted { add { _UploadCompleted += value; } remove { _UploadCompleted -= value; } }

		public event ValnelixWebRequestSent RequestSent { add { _RequestSent += value; } remove { _RequestSent -= value; } }
		public event ValnelixWebResponseReceived ResponseReceived { add { _ResponseReceived += value; } remove { _ResponseReceived -= value; } }

		public event ApplianceReceivedEventHandler ApplianceReceived { add { _ApplianceReceived += value; } remove { _ApplianceReceived -= value; } }
		public event AppliancesReceivedEventHandler AppliancesReceived { add { _AppliancesReceived += value; } remove { _AppliancesReceived -= value; } }
		public event BackupReceivedEventHandler BackupReceived { add { _BackupReceived += value; } remove { _BackupReceived -= value; } }
		public event BackupsReceivedEventHandler BackupsReceived { add { _BackupsReceived += value; } remove { _BackupsReceived -= value; } }
		public event FeatureReceivedEventHandler FeatureReceived { add { _FeatureReceived += value; } remove { _FeatureReceived -= value; } }
		public event FeaturesReceivedEventHandler FeaturesReceived { add { _FeaturesReceived += value; } remove { _FeaturesReceived -= value; } }
		public event GatewayReceivedEventHandler GatewayReceived { add { _GatewayReceived += value; } remove { _GatewayReceived -= value; } }
		public event GatewaysReceivedEventHandler GatewaysReceived { add { _GatewaysReceived += value; } remove { _GatewaysReceived -= value; } }
		public event GroupReceivedEventHandler GroupReceived { add { _GroupReceived += value; } remove { _GroupReceived -= value; } }
		public event GroupsReceivedEventHandler GroupsReceived { add { _GroupsReceived += value; } remove { _GroupsReceived -= value; } }
		public event LicenseReceivedEventHandler LicenseReceived { add { _LicenseReceived += value; } remove { _LicenseReceived -= value; } }
		public event LicensesReceivedEventHandler LicensesReceived { add { _LicensesReceived += value; } remove { _LicensesReceived -= value; } }
		public event LocationReceivedEventHandler LocationReceived { add { _LocationReceived += value; } remove { _LocationReceived -= value; } }
		public event LocationsReceivedEventHandler LocationsReceived { add { _LocationsReceived += value; } remove { _LocationsReceived -= value; } }
		public event ModuleReceivedEventHandler ModuleReceived { add { _ModuleReceived += value; } remove { _ModuleReceived -= value; } }
		public event ModulesReceivedEventHandler ModulesReceived { add { _ModulesReceived += value; } remove { _ModulesReceived -= value; } }
		public event RuleReceivedEventHandler RuleReceived { add { _RuleReceived += value; } remove { _RuleReceived -= value; } }
		public event RulesReceivedEventHandler RulesReceived { add { _RulesReceived += value; } remove { _RulesReceived -= value; } }

		#endregion

		#region Protected members

		/// <summary>
		/// Queues of outgoing requests and incoming responses, visible to derived classes.
		/// </summary>
		protected Queue _WebRequestQueue;
		protected Queue _WebResponseQueue;
		/// <summary>
		/// Maps resource names such as "authentication" to base urls; read through ValnelixUrlList.
		/// </summary>
		private Dictionary<string, string> _ValnelixUrlList;
		private ValnelixWebClient _Client;
		private X509Certificate2Collection _Certs;
		private CookieContainer _CookieContainer;
		/// <summary>
		/// Cookies from the last portal login, taken from the client's container for the
		/// authentication url.
		/// </summary>
		private CookieCollection _Cookies;
		private NetworkCredential _BasicCredentials;
		private NetworkCredential _NetworkCredentials;
		private NetworkCredential _PortalCredentials;

		#endregion

		#region Instance Properties

		[XmlIgnore]
		public Dictionary<string, string> ValnelixUrlList
		{
			get
			{
				// Lazily refilled when the list has been cleared, so readers never see null unless
				// RefreshValnelixUrlList leaves it null.
				if (this._ValnelixUrlList == null)
					this.RefreshValnelixUrlList();

				return this._ValnelixUrlList;
			}
		}

		[XmlIgnore]
		public NetworkCredential Credentials { get; set; }

		[XmlIgnore]
		public User User { get; internal set; }

		/// <summary>
		/// Request timeout value shared by calls made through this instance.
		/// </summary>
		[XmlIgnore]
		public int Timeout { get; set; }

		/// <summary>
		/// Keyed store for values kept between calls on this instance.
		/// </summary>
		[XmlIgnore]
		public Dictionary<string, object> Cache { get; internal set; }

		#endregion

		/// <summary>
		/// Constructor for the MainRest object.
		/// </summary>
		public MainRest()
		{
			// Default request timeout; requests made with this value must finish within it.
			this.Timeout = 1000;
			this.Cache = new Dictionary<string, object>();
			this._Certs = new X509Certificate2Collection();
			this._CookieContainer = new CookieContainer();
			// The client is created here, so the null checks in the authenticate methods only
			// matter after the field is cleared elsewhere.
			this._Client = this.GetNewWebClient();

			// Filled eagerly so ValnelixUrlList is ready before the first authentication call
			// needs the "authentication" entry.
			this.RefreshValnelixUrlList();
		}

		/// <summary>
		/// Deconstructor for the MainRest object.
		/// </summary>
		~MainRest()
		{
			// Unauthenticate the Gateway authentication
			this.Unauthenticate();
		}

		#region Authentication Methods

		/// <summary>
		/// Authenticates the supplied Credentials.  For Gateways,
		/// this authenticates the basic Network credentials.
		/// </summary>
		/// <param name="credentials">The NetworkCredentials object to authenticate against the Gateway.</param>
		/// <returns>True if the NetworkCredentials were able to authenticate successfully; false otherwise.</returns>
		public virtual bool AuthenticateNetwork(NetworkCredential credentials)
		{
			// Store the network credentails
			this.Credentials = credentials;

			// Create a new web client
			if (this._Client == null)
				this._Client = new ValnelixWebClient();

			// Store and apply the credentials
			this._NetworkCredentials = credentials;
			// The credentials are applied to the shared client before probing, so they stay on the
			// client even when this method returns false.
			this._Client.AddBasicAuth(credentials);

			// Set some defaults
			string url = this.GetUrl("system/status/system.xml", false);
			string exception = null;

			// Try 1: Real time call
			try
			{
				// Attempt to download the system status from the gateway
				string data = this._Client.DownloadString(url);

				// If we've reached this point, we are good to go!
				return true;
			}
			catch (WebException ex)
			{
				// WebException.Message is matched on the text "404", not on a status code, so a
				// not-found reply whose message lacks those digits skips the fallback and returns
				// false without logging.
				if (ex.Message.Contains("404"))
				{
					try
					{
						// Fallback probe for gateways without the system status resource; any
						// successful download here counts as a good login, whatever the body
						// holds.
						url = this.GetUrl("core/direct_objects?type=dummy", false);

						// Attempt to download the direct objects from the gateway
						string data = this._Client.DownloadString(url);

						// If we've reached this point, we are good to go!
						return true;
					}
					catch (Exception exc2)
					{ exception = exc2.Message; }
				}
			}
			catch (Exception ex)
			{ exception = ex.Message; }

			// Only reached with a message when a probe threw; a WebException whose message lacks
			// "404" leaves exception null and logs nothing.
			if (exception != null)
			{
				Console.WriteLine(string.Format("Error during login:\r\n{0}\r\n{1}", this.GetType(), exception));
			}

			// If we've reached this point, the credentials were not authenticated
			return false;
		}

		/// <summary>
		/// Authenticates the supplied parameters against the Gateway.
		/// </summary>
		/// <param name="username">The username to authenticate against the Gateway.</param>
		/// <param name="password">The password to authenticate against the Gateway.</param>
		/// <returns>True if the arguments were able to authenticate successfully; false otherwise.</returns>
		public virtual bool AuthenticateNetwork(string username, string password)
		{
			// Make sure we have been supplied with a username first
			if (string.IsNullOrEmpty(username))
				return false;

			// A null password becomes an empty string so the credential can still be built; an
			// empty username is rejected before this point.
			return AuthenticateNetwork(new NetworkCredential(username, password ?? string.Empty));
		}

		/// <summary>
		/// Authenticates the supplied Credentials.  For Gateways,
		/// this is the portal authentication.
		/// </summary>
		/// <param name="credentials">The NetworkCredentials object to authenticate against the Portal.</param>
		/// <returns>True if the NetworkCredentials were able to authenticate successfully; false otherwise.</returns>
		public virtual bool AuthenticatePortal(NetworkCredential credentials)
		{
			// Make sure the authentication call is available
			if (!this.ValnelixUrlList.ContainsKey("authentication"))
				return false;

			// Authenticate to the basic resources first
			if (!this.AuthenticateBasic(credentials))
				return false;

			// Create a new web client
			if (this._Client == null)
				this._Client = new ValnelixWebClient();

			// Store and apply the credentials
			this._PortalCredentials = credentials;

			// Attempt a direct login
			string url = string.Format("{0}login", this.ValnelixUrlList["authentication"]);

			try
			{
				// Attempt to log in to the network
				Stream stream = this._Client.OpenRead(url);
				// A deserialized null User means the login reply could not be read, so the session
				// is not treated as signed in.
				this.User = (User)XmlSerializationHelper.DeserializeObject(stream, typeof(User), null, null);

				// Check for success
				if (this.User == null)
					return false;

				// If we make it this far, get the User object
				this._Cookies = this._Client.CookieContainer.GetCookies(new Uri(this.ValnelixUrlList["authentication"]));

				// A login reply that set no cookies for the authentication url gives no session to
				// reuse, so it fails even with a valid User.
				if (this._Cookies == null || this._Cookies.Count < 1)
					return false;

				// Only the first cookie for the authentication url is checked; the login counts as
				// good while that cookie has not expired, whatever the other cookies hold.
				return (!this._Cookies[0].Expired);
			}
			catch (Exception ex)
			{
				Console.WriteLine(string.Format("Error during login:\r\n{0}\r\n{1}", this.GetType(), ex));
			}

			// If we've reached this point, the credentials were not authenticated
			return false;
		}

		/// <summary>
		/// Authenticates the supplied parameters against the Portal url provided in the 
		/// Gateway's System Resources directly.
		/// </summary>
		/// <param name="username">The username to authenticate against the Gateway.</param>
		/// <param name="password">The password to authenticate against the Gateway.</param>
		/// <returns>True if the arguments were able to authenticate successfully; false otherwise.</returns>
		public virtual bool AuthenticatePortal(string username, string password)
		{
			// Make sure we have been supplied with a username first
			if (string.IsNullOrEmpty(username))
				return false;

			// Same rule as the network overload: empty username fails, null password becomes
			// empty.
			return AuthenticatePortal(new NetworkCredential(username, password ?? string.Empty));
		}

		/// <summary>
		/// Authenticates the supplied Credentials.  For Gateways,
		/// this is the basic authentication.
		/// </summary>
		/// <param name="credentials">The NetworkCredentials object to authenticate against the Gateway.</param>
		/// <returns>True if the NetworkCredentials were able to authenticate successfully; false otherwise.</returns>
		public virtual bool AuthenticateBasic(NetworkCredential credentials)
		{
			// Make sure we have credentials
			if (credentials == null)
				return false;

			// Create a new web client
			if (this._Client == null)
				this._Client = new ValnelixWebClient();

			// Store and apply the credentials
			this._BasicCredentials = credentials;
			// Applied to the shared client, so later portal and network calls also send these
			// basic credentials.
			this._Client.AddBasicAuth(this._BasicCredentials);

			// Any failure of the probe download, including a timeout or a bad reply, is logged and
			// reported as failed authentication rather than thrown.
			try
			{
				// Get the directobjects resource url
				string url = this.GetUrl(null, false);

				// Attempt to log in to the network
				this._Client.DownloadString(url);

				// If we've reached this point, we are good to go!
				return true;
			}
			catch (Exception ex)
			{
				Console.WriteLine(string.Format("Error during login:\r\n{0}\r\n{1}", this.GetType(), ex));
			}

			// If we've reached this point, the credentials were not authenticated
			return false;
		}

		/// <summary>
		/// Authenticates the supplied parameters against the Network url provided in the 
		/// Gateway's System Resources directly with basic authentication.
		/// </summary>
		/// <param name="username">The username to authenticate against the Gateway.</param>
		/// <param name="password">The password to authenticate against the Gateway.</param>
		/// <returns>True if the arguments were able to authenticate successfully; false otherwise.</returns>
		public virtual bool AuthenticateBasic(string username, string password)
		{
			// Make sure we have been supplied with a username first
			if (string.IsNullOrEmpty(username))
				return false;

			// Same rule as the other overloads: empty username fails, null password becomes empty.
			return AuthenticateBasic(new NetworkCredential(username, password ?? string.Empty));
		}

		/// <summary>
		/// Unauthenticates from the Gateway.
		/// </summary>
		/// <returns>A boolean value indicating whether the unauthentication was successful or not.</returns>
		public virtual bool Unauthenticate()
		{
			// Unauthenticate from the portal
			if (!this.UnauthenticatePortal())
				return false;

			// Only work with populated objects
			if (this.User != null)
				this.User.Dispose();
			// Everything below is cleared only after the portal sign-out succeeds; if it fails,
			// the user, credentials and cookies are all kept and false is returned.
			if (this.Credentials != null)
				this.Credentials = null;
			// Dropping the container discards stored session cookies; requests made after this
			// need a new container to keep cookies.
			if (this._CookieContainer != null)
				this._CookieContainer = null;
			if (this._Cookies != null)
				this._Cookies = null;
			if (this._BasicCredentials != null)
				this._BasicCredentials = null;
			if (this._NetworkCredentials != null)
				this._NetworkCredentials = null;
			if (this._PortalCredentials != null)
				this._PortalCredentials = null;

			// True means local state was cleared, after the portal sign-out reported success.
			return true;
		}

		#endregion
	}
}
